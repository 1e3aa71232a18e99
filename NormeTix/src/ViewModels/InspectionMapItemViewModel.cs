/*
 * Holds the identifiers, type, status and edit flag of one inspection shown as an item on a map,
 * on top of the asset fields it inherits. Each setter stores its value through the inherited
 * SetProperty. The InspectionStatus and EditMode setters also raise a change for StatusColour,
 * because that colour is computed from those two values and has no backing field. MapUniqueId
 * gives the map the inspection's unique ID as a read-only key.
 */
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using System.Drawing;

namespace NormeTix.ViewModels
{
    public class InspectionMapItemViewModel : AssetMapItemViewModel, IInspectionMapItemViewModel
    {
        private int? _inspectionID;
        private string _inspectionUniqueID;
        private int? _otherDirectionInspectionID;
        private string _otherDirectionInspectionUniqueID;
        private int? _contractID;
        private int? _regionID;
        private int _inspectionGroupID;
        private string _inspectionGroupUniqueID;
        private int? _quickInspectionParentID;
        private InspectionType _inspectionType;
        private InspectionStatus _inspectionStatus;
        private bool _editMode;

        /// <summary>
        /// A plain auto-property. Setting it raises no change notification, and nothing here keeps
        /// it in step with InspectionID or the other fields.
        /// </summary>
        public Inspection Inspection { get; set; }
       

        public int? InspectionID
        {
            get
            {
                return _inspectionID;
            }

            set
            {
                SetProperty(ref _inspectionID, value);
            }
        }

        public string InspectionUniqueID
        {
            get
            {
                return _inspectionUniqueID;
            }

            set
            {
                SetProperty(ref _inspectionUniqueID, value);
            }
        }

        public int? OtherDirectionInspectionID
        {
            get
            {
                return _otherDirectionInspectionID;
            }

            set
            {
                SetProperty(ref _otherDirectionInspectionID, value);
            }
        }

        public string OtherDirectionInspectionUniqueID
        {
            get
            {
                return _otherDirectionInspectionUniqueID;
            }

            set
            {
                SetProperty(ref _otherDirectionInspectionUniqueID, value);
            }
        }

        public int? ContractID
        {
            get
            {
                return _contractID;
            }

            set
            {
                SetProperty(ref _contractID, value);
            }
        }

        public int? RegionID
        {
            get
            {
                return _regionID;
            }

            set
            {
                SetProperty(ref _regionID, value);
            }
        }

        public int InspectionGroupID
        {
            get
            {
                return _inspectionGroupID;
            }

            set
            {
                SetProperty(ref _inspectionGroupID, value);
            }
        }

        public string InspectionGroupUniqueID
        {
            get
            {
                return _inspectionGroupUniqueID;
            }

            set
            {
                SetProperty(ref _inspectionGroupUniqueID, value);
            }
        }

        public int? QuickInspectionParentID
        {
            get
            {
                return _quickInspectionParentID;
            }

            set
            {
                SetProperty(ref _quickInspectionParentID, value);
            }
        }

        public InspectionType InspectionType
        {
            get
            {
                return _inspectionType;
            }

            set
            {
                SetProperty(ref _inspectionType, value);
            }
        }

        public InspectionStatus InspectionStatus
        {
            get
            {
                return _inspectionStatus;
            }

            set
            {
                SetProperty(ref _inspectionStatus, value);
                // StatusColour has no setter, so bindings learn that it changed only from this
                // call. Without it, a map item whose status moved to Completed would keep showing
                // its old colour.
                RaisePropertyChanged(() => StatusColour);
            }
        }

        /// <summary>
        /// Reads the same field as InspectionUniqueID but has no change notification of its own.
        /// Setting InspectionUniqueID does not raise a change for MapUniqueId.
        /// </summary>
        public string MapUniqueId
        {
            get
            {
                return _inspectionUniqueID;
            }
        }

        public bool EditMode
        {
            get
            {
                return _editMode;
            }

            set
            {
                SetProperty(ref _editMode, value);
                // Needed for the same reason as in InspectionStatus. Turning EditMode on or off
                // switches the colour between the edit colour and the status colour.
                RaisePropertyChanged(() => StatusColour);
            }
        }

        public override string ToString()
        {
            // With InspectionID 42 and AssetName "Bridge" this gives "Inspection - 42 - Bridge". A
            // null InspectionID formats as an empty string, giving "Inspection -  - Bridge".
            return string.Format("Inspection - {0} - {1}",InspectionID, AssetName);
        }

        public Color StatusColour
        {
            get
            {
                // Edit mode takes precedence over every status, so an item being edited shows the
                // edit colour even if its inspection is completed.
                if (EditMode) return Colour.NormeTixGreen;
                // The scheduled colour is the fallback. Any status other than Running, Paused or
                // Completed keeps it, because the switch has no default branch.
                var colour = Colour.InspectionScheduled;
                switch (InspectionStatus)
                {
                    case InspectionStatus.Running:
                        colour = Colour.InspectionInProgress;
                        break;
                    case InspectionStatus.Paused:
                        colour = Colour.InspectionPaused;
                        break;
                    case InspectionStatus.Completed:
                        colour = Colour.InspectionComplete;
                        break;
                }
                return colour;
            }
        }


    }
}
