/*
 * Holds an asset type's position under an asset class together with its chain of parent types, and
 * converts it to and from text of the form "C<class>-<parent>-...-<type>". FromString parses that
 * text and ToString writes it back. Equals and GetHashCode both compare that text, so two nodes
 * are equal exactly when class, parents in order, and type match. Cloning returns a member-wise
 * copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.Data.DataServices.Assets
{
    public class AssetTypeNode : IDeepClonable
    {
        public int AssetClassId { get; set; }
        public int AssetTypeId { get; set; }
        /// <summary>
        /// Starts as an empty list so FromString can add parents directly; ToString also tolerates
        /// null.
        /// </summary>
        public List<int> AssetTypeParents { get; set; } = new List<int>();

        /// <summary>
        /// For example, "C3-10-12-15" gives class 3, parents [10,12] and type 15, while "C3-15"
        /// gives class 3, no parents and type 15. Null, text not starting with "C", text with no
        /// dash, or any segment that is not an integer (such as the empty one in "C3--15") returns
        /// null.
        /// </summary>
        public static AssetTypeNode FromString(string nodeId)
        {
            if (nodeId == null || !nodeId.StartsWith("C", StringComparison.CurrentCulture) || !nodeId.Contains("-"))
            {
                return null;
            }

            var strs = nodeId.Split('-');

            var node = new AssetTypeNode();

            try
            {
                // Every "C" in the first segment is removed before parsing, so "C3" becomes 3.
                if (Int32.TryParse(strs[0].Replace("C", ""), out var parsedAssetClassId))
                {
                    node.AssetClassId = parsedAssetClassId;
                }
                else
                {
                    return null;
                }

                // Segments between the first and last are parents, kept in order; with only two
                // segments the loop does not run.
                for (var i = 1; i < strs.Length - 1; i++)
                {
                    if (Int32.TryParse(strs[i], out var parsedId))
                    {
                        node.AssetTypeParents.Add(parsedId);
                    }
                    else
                    {
                        return null;
                    }
                }

                if (Int32.TryParse(strs[strs.Length - 1], out var parsedAssetTypeId))
                {
                    node.AssetTypeId = parsedAssetTypeId;
                }
                else
                {
                    return null;
                }

                return node;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            string assetTypeParents = "";

            if (AssetTypeParents != null && AssetTypeParents.Count > 0)
            {
                assetTypeParents = "-" + string.Join("-", AssetTypeParents.ToArray());
            }

            return $"C{AssetClassId}{assetTypeParents}-{AssetTypeId}";
        }

        public override bool Equals(object obj)
        {
            // Null or a non-AssetTypeNode argument gives false.
            return (obj as AssetTypeNode)?.ToString()?.Equals(ToString()) ?? false;
        }

        public override int GetHashCode()
        {
            // Hashes the same text Equals compares, so equal nodes share a hash.
            return ToString().GetHashCode();
        }

        public IDeepClonable ShallowClone()
        {
            return MemberwiseClone() as AssetTypeNode;
        }

        /// <summary>
        /// The copy is member-wise, so the clone and the original share one AssetTypeParents list,
        /// and adding to either list changes both.
        /// </summary>
        public IDeepClonable DeepClone()
        {
            return ShallowClone();
        }
    }
}
