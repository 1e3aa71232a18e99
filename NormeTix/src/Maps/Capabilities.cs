/*
 * Parses a WMTS capabilities XML document fetched from a URL into lists of tile matrix sets and
 * layers. LoadFromURL reads the whole document first. It then walks the TileMatrixSet elements,
 * building their tile matrices, and then walks the Layer elements, building set links with tile
 * limits, a resource URL template and a style identifier. Layers refer to sets only by identifier
 * strings, and no object links are made between them. Entries with missing or non-numeric fields
 * are skipped silently rather than failing the load.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace NormeTix.Maps
{
    public class Capabilities
    {
        /// <summary>
        /// Layers configured by the capabilities document
        /// </summary>
        public List<Layer> Layers { get; set; }


        /// <summary>
        /// Tile Matrix Sets configured by the capabilities document
        /// </summary>
        public List<TileMatrixSet> TileMatrixSets { get; set; }


        public void LoadFromURL(string xmlURL)
        {
            // Check if the Document loaded properly, asset capabilities always returns a XML document.
            XDocument doc;
            // XmlReader.Create treats the string as a URI, so network or malformed XML errors
            // throw out of this method. Ignoring DTDs lets documents with a DOCTYPE load instead
            // of throwing.
            using (var reader = XmlReader.Create(xmlURL, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                doc = XDocument.Load(reader);
            var root = doc.Elements().FirstOrDefault();
            // A missing root, or a root without attributes, ends parsing before either property is
            // assigned, so both keep their earlier values (null on a fresh instance).
            if (root?.HasAttributes != true)
                return;

            // Element lookups match the exact namespace URI, so elements in any other namespace
            // are never found.
            XNamespace wmts = "http://www.opengis.net/wmts/1.0"; // Namespace for all WMTS calls.
            XNamespace ows = "http://www.opengis.net/ows/1.1";   // Namespace for all identifiers.

            // Get configured Tile matrix sets.
            var xTileMatrixSets = root.Descendants(wmts + "TileMatrixSet");
            // Replaced on every call that passes the root check, so earlier results are discarded
            // rather than merged.
            TileMatrixSets = new List<TileMatrixSet>();

            foreach (var xTileMatrixSet in xTileMatrixSets)
            {
                // Descendants searches at any depth, so it also finds the wmts:TileMatrixSet child
                // inside each layer's TileMatrixSetLink, which holds only identifier text. This
                // check skips those because they have no child elements.
                if (!xTileMatrixSet.HasElements)
                    continue;

                var xTileMatrices = xTileMatrixSet.Descendants(wmts + "TileMatrix");
                var tileMatrices = new List<TileMatrix>();

                foreach (var xTileMatrix in xTileMatrices)
                {
                    var tileWidth = xTileMatrix.Element(wmts + "TileWidth")?.Value;
                    var tileHeight = xTileMatrix.Element(wmts + "TileHeight")?.Value;
                    var matrixWidth = xTileMatrix.Element(wmts + "MatrixWidth")?.Value;
                    var matrixHeight = xTileMatrix.Element(wmts + "MatrixHeight")?.Value;
                    var scaleDenominator = xTileMatrix.Element(wmts + "ScaleDenominator")?.Value;

                    // All five values must parse, or the whole matrix is dropped. ScaleDenominator
                    // uses the invariant culture with Float style, so "559082264.0287178" or
                    // "5.59E8" parse the same under any locale.
                    if (!int.TryParse(tileWidth, out var tileWidthValue)
                        || !int.TryParse(tileHeight, out var tileHeightValue)
                        || !int.TryParse(matrixWidth, out var matrixWidthValue)
                        || !int.TryParse(matrixHeight, out var matrixHeightValue)
                        || !double.TryParse(scaleDenominator, NumberStyles.Float, CultureInfo.InvariantCulture, out var scaleDenominatorValue))
                        continue;

                    var tileMatrix = new TileMatrix
                    {
                        Identifier = xTileMatrix.Element(ows + "Identifier")?.Value,
                        TileWidth = tileWidthValue,
                        TileHeight = tileHeightValue,
                        MatrixWidth = matrixWidthValue,
                        MatrixHeight = matrixHeightValue,
                        ScaleDenominator = scaleDenominatorValue
                    };
                    tileMatrices.Add(tileMatrix);
                }
                
                // A set is still added when none of its matrices parsed, with an empty
                // TileMatrices list.
                var tileMatrixSet = new TileMatrixSet()
                {
                    Identifier = xTileMatrixSet.Element(ows + "Identifier")?.Value,
                    TileMatrices = tileMatrices
                };
                TileMatrixSets.Add(tileMatrixSet);
            }


            // Get configured layers.
            var xlayers = root.Descendants(wmts + "Layer");
            Layers = new List<Layer>();

            // Every Layer element at any depth becomes a Layer, even one with no links or resource
            // URLs.
            foreach (var xLayer in xlayers)
            {
                // Check all tilematrixsetlinks, parses all the configured tilematrixlimits.
                var xTileMatrixSetLinks = xLayer.Descendants(wmts + "TileMatrixSetLink");
                var tileMatrixSetLinks = new List<TileMatrixSetLink>();
                foreach (var xTileMatrixSetLink in xTileMatrixSetLinks)
                {
                    var xTileMatrixLimitsCollection = xTileMatrixSetLink.Descendants(wmts + "TileMatrixLimits");
                    var tileMatricLimitsCollection = new List<TileMatrixLimits>();
                    // Limits sit under their set link, so each link keeps its own bounds per tile
                    // matrix.
                    foreach (var xTileMatrixLimits in xTileMatrixLimitsCollection)
                    {
                        var minRow = xTileMatrixLimits.Element(wmts + "MinTileRow")?.Value;
                        var maxRow = xTileMatrixLimits.Element(wmts + "MaxTileRow")?.Value;
                        var minCol = xTileMatrixLimits.Element(wmts + "MinTileCol")?.Value;
                        var maxCol = xTileMatrixLimits.Element(wmts + "MaxTileCol")?.Value;

                        // Any missing or non-integer bound drops that limits entry only, and the
                        // rest of the link is kept.
                        if (!int.TryParse(minRow, out var minRowValue)
                            || !int.TryParse(maxRow, out var maxRowValue)
                            || !int.TryParse(minCol, out var minColValue)
                            || !int.TryParse(maxCol, out var maxColValue))
                            continue;

                        var tileMatrixLimits = new TileMatrixLimits
                        {
                            TileMatrixIdentifier = xTileMatrixLimits.Element(wmts + "TileMatrix")?.Value,
                            MinTileRow = minRowValue,
                            MaxTileRow = maxRowValue,
                            MinTileCol = minColValue,
                            MaxTileCol = maxColValue
                        };
                        tileMatricLimitsCollection.Add(tileMatrixLimits);
                    }

                    var tileMatric = new TileMatrixSetLink
                    {
                        TileMatrixSetIdentifier = xTileMatrixSetLink.Element(wmts + "TileMatrixSet")?.Value,
                        TileMatrixLimits = tileMatricLimitsCollection
                    };
                    tileMatrixSetLinks.Add(tileMatric);
                }


                // Check all resource URLs and parse all first URL template with PNG format.
                // If no png format found, get the first one available.
                // Specifically we want PNG format as this format supports transparency.
                var resourceURL = xLayer.Descendants(wmts + "ResourceURL")
                    .Where(resourceURL => resourceURL.Attribute("format")?.Value == "image/png")
                    .Select(resourceURL => resourceURL.Attribute("template")?.Value)
                    .FirstOrDefault();
                // The PNG match is an exact, case-sensitive format string. If a layer has jpeg
                // then png entries, the png template wins. With only jpeg, the fallback takes the
                // first ResourceURL in document order. With no ResourceURL at all, the template
                // stays null.
                if (string.IsNullOrWhiteSpace(resourceURL))
                    resourceURL = xLayer.Descendants(wmts + "ResourceURL").FirstOrDefault()?.Attribute("template")?.Value;


                // Get the default style.
                var xDefaultStyle = xLayer.Element(wmts + "Style");

                // Parse layer.
                var layer = new Layer
                {
                    StyleIdentifier = xDefaultStyle.Element(ows + "Identifier")?.Value,
                    ResourceURLTemplate = resourceURL,
                    TileMatrixSetLinks = tileMatrixSetLinks
                };
                // The style comes from the layer's first direct wmts:Style child, and its
                // identifier is null when that style has no ows:Identifier.
                Layers.Add(layer);
            }
        }
    }
}
