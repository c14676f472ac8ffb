/*
 * Integer parameter that stores enum values as their integer codes and reads archives in three
 * layouts. Read first gathers enum names from "PARAM" chunks and detaches any "ISchemaSurface"
 * chunk, then lets the integer base read the rest. Names found in "PARAM" chunks are appended to
 * path {0}; failing that, a detached "ISchemaSurface" chunk replaces all persistent data with
 * values rebuilt branch by branch. Names are matched case-insensitively and converted to their
 * integer codes.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using GH_IO.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZenviNia.GH
{
    /// <summary>
    /// TEnum must be IConvertible so Convert.ToInt32 can turn a parsed value into the integer
    /// stored in the base data.
    /// </summary>
    public abstract class ggEnumParam<TEnum> : Grasshopper.Kernel.Parameters.Param_Integer where TEnum : struct, IConvertible
    {
        /// <summary>
        /// name is the item name matched inside "PARAM" chunks; inname is the sub-chunk and item
        /// name looked up inside "ISchemaSurface" items.
        /// </summary>
        string name = typeof(TEnum).Name, inname = "";

        /// <summary>
        /// Overwrites the field initializer, so by default both names equal the enum type's name.
        /// </summary>
        protected ggEnumParam() { name = inname = typeof(TEnum).Name; }
        /// <summary>
        /// Lets a subclass read archives where the chunk and item names differ from the enum type's
        /// name.
        /// </summary>
        protected ggEnumParam(string chunkName, string itemName) { inname = chunkName; name = itemName; }
        /// <summary>Retrieves the exposure level of this object.</summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>Reads the object from a binary archive.</summary>
        /// <param name="reader">Reader object to read from. </param>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string name = this.name;
            global::GH_IO.Serialization.GH_IReader foundchunk = null;
            List<int> types = new List<int>();
            GH_Chunk tempchunk = null;
            #region read from params
            // The chunk is detached before base.Read so the integer parser never sees it;
            // foundchunk keeps a reference for the rebuild below.
            if (reader.ChunkExists("ISchemaSurface"))
                foundchunk = reader.FindChunk("ISchemaSurface");
            if (foundchunk != null)
                ((GH_Chunk)reader).RemoveChunk("ISchemaSurface");
            // Scans from last to first, so codes land in reverse chunk order: chunks naming A then
            // B give [B, A].
            for (int i = reader.ChunkCount - 1; i >= 0; i--)
            {
                if (string.Compare(reader.Chunks[i].Name, "PARAM", true) == 0)
                {
                    tempchunk = reader.Chunks[i] as GH_Chunk;
                    // Only the first sub-chunk is inspected, and only when it holds exactly one
                    // item.
                    tempchunk = tempchunk.Chunks[0] as GH_Chunk;
                    if (tempchunk.ItemCount == 1)
                    {
                        GH_Item gH_Item = tempchunk.Items[0];
                        if (string.Compare(gH_Item.Name, name, true) == 0)
                        {
                            string input = gH_Item._string;
                            // Null or unparseable names are skipped instead of stored as null.
                            if (input != null && Enum.TryParse<TEnum>(input, true, out TEnum ga))
                                types.Add(Convert.ToInt32(ga));
                        }
                    }
                }
            }
            #endregion
            // Errors from the base read are swallowed; whatever it filled in before failing stays
            // in PersistentData, and Read still returns true.
            try
            {
                base.Read(reader);
            }
            catch (Exception) { }
            // This branch wins over the "ISchemaSurface" rebuild; the codes are appended after any
            // data the base already read on path {0}.
            if (types.Count > 0)
            {
                List<GH_Integer> f4 = base.PersistentData.EnsurePath(new GH_Path(0));
                for (int fi = 0; fi < types.Count; ++fi)
                    f4.Add(new GH_Integer(types[fi]));
                return true;
            }
            if (foundchunk != null)
            {
                // Anything the base read is discarded here, so the detached chunk fully replaces
                // the data.
                base.PersistentData.Clear();
                int num = 0;
                // Without a "Count" value the data stays empty and the read still reports success.
                if (!foundchunk.TryGetInt32("Count", ref num))
                    return true;
                for (int k = 0; k < num; k++)
                {
                    GH_IReader branch = foundchunk.FindChunk("Branch", k);
                    string path_string = branch.GetString("Path");
                    GH_Path path = new GH_Path();
                    // Each branch carries its own path string, so the rebuilt tree keeps the saved
                    // branch layout.
                    path.FromString(path_string);
                    List<GH_Integer> list = base.PersistentData.EnsurePath(path);
                    int chunkCount = branch.GetInt32("Count");
                    for (int l = 0; l < chunkCount; l++)
                    {
                        GH_IReader fchunk = branch.FindChunk("item", l);
                        // A missing item adds a null, keeping later items at their saved indices.
                        if (fchunk == null) list.Add(null);
                        else
                        {
                            GH_IReader sChunk = fchunk.FindChunk(inname);
                            if (sChunk != null)
                            {
                                if (sChunk.ItemExists(inname))
                                {
                                    // A named value that fails to parse becomes null, not a
                                    // default code.
                                    if (Enum.TryParse<TEnum>(sChunk.GetString(inname), true, out TEnum ga))
                                        list.Add(new GH_Integer(Convert.ToInt32(ga)));
                                    else list.Add(null);
                                }
                                else
                                {
                                    // Without the named item, each item is parsed as a name and
                                    // falls back to its raw int32, so one item can add several
                                    // values.
                                    foreach (GH_Item sc in sChunk.Items)
                                    {
                                        if (Enum.TryParse<TEnum>(sc._string, true, out TEnum ga))
                                            list.Add(new GH_Integer(Convert.ToInt32(ga)));
                                        else list.Add(new GH_Integer(sc._int32));
                                    }
                                }
                            }
                            else
                            {
                                // Items with no inname sub-chunk are taken as raw integers with no
                                // parsing.
                                foreach (GH_Item v in fchunk.Items)
                                    list.Add(new GH_Integer(v._int32));
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
