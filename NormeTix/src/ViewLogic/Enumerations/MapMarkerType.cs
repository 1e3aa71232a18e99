namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The part of an item a map marker stands for.
    /// </summary>
    public enum MapMarkerType
    {
        None,
        Normal,
        Point,
        Single,
        Start,
        End,
        StartPoint,
        EndPoint,
        Line,
        LineStart,
        LineEnd,
        LineString,
        Centre,
        CircleStart,
        AssetStart,
        AssetEnd,
        Job
    }
}
