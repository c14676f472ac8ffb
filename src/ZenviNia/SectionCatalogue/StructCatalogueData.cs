/*
 * Builds the standard-section catalogue from a fixed text table. fillCatalogueCollection reads
 * each table line, converts its dimensions to metres and hands the shape keyword and dimensions to
 * StructBaseProperties.CreateShape. Each resulting section is filed under its region, then its
 * family, then its title, in sorted dictionaries. The finished map is assigned to mRegisters.
 * CatalogueSections later walks that map to search the catalogue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZenviNia.Structure.Props;

namespace ZenviNia.SectionCatalogue
{
    public partial class StructCatalogueCollection
    {
        /// <summary>
        /// The catalogue regions; All searches every region and None searches none.
        /// </summary>
        public enum Region { All, None, Australia, Europe, USA }

        /// <summary>
        /// The standard sections, one a line: region; family; title; unit of the dimensions (mm or
        /// in); shape keyword and dimensions in the order of the canonical text of
        /// StructBaseProperties (I: h b tw tf r; RHS: h b tw tf r ri; L and U: h b tw tf r er;
        /// CHS: d t).
        /// </summary>
        static readonly string[] sSections =
        {
            "Australia;UB;150UB14.0;mm;I 150 75 5.0 7.0 8.0",
            "Australia;UB;200UB25.4;mm;I 203 133 5.8 7.8 8.9",
            "Australia;UB;250UB31.4;mm;I 252 146 6.1 8.6 8.9",
            "Australia;UB;310UB40.4;mm;I 304 165 6.1 10.2 11.4",
            "Australia;UB;410UB53.7;mm;I 403 178 7.6 10.9 11.4",
            "Australia;UC;150UC30.0;mm;I 158 153 6.6 9.4 8.9",
            "Australia;UC;200UC46.2;mm;I 203 203 7.3 11.0 11.4",
            "Australia;UC;250UC72.9;mm;I 254 254 8.6 14.2 12.7",
            "Australia;PFC;150PFC;mm;U 150 75 6.0 9.5 10 0",
            "Australia;PFC;200PFC;mm;U 200 75 6.0 12.0 12 0",
            "Australia;PFC;250PFC;mm;U 250 90 8.0 15.0 12 0",
            "Australia;EA;75X75X6EA;mm;L 75 75 6 6 8 3",
            "Australia;EA;100X100X10EA;mm;L 100 100 10 10 8 5",
            "Australia;SHS;50X50X3.0SHS;mm;RHS 50 50 3.0 3.0 6.0 3.0",
            "Australia;SHS;75X75X5.0SHS;mm;RHS 75 75 5.0 5.0 12.5 7.5",
            "Australia;SHS;100X100X6.0SHS;mm;RHS 100 100 6.0 6.0 15.0 9.0",
            "Australia;RHS;100X50X4.0RHS;mm;RHS 100 50 4.0 4.0 10.0 6.0",
            "Australia;RHS;150X100X6.0RHS;mm;RHS 150 100 6.0 6.0 15.0 9.0",
            "Australia;CHS;60.3X4.5CHS;mm;CHS 60.3 4.5",
            "Australia;CHS;88.9X5.5CHS;mm;CHS 88.9 5.5",
            "Australia;CHS;114.3X6.0CHS;mm;CHS 114.3 6.0",
            "Australia;CHS;168.3X7.1CHS;mm;CHS 168.3 7.1",

            "Europe;IPE;IPE200;mm;I 200 100 5.6 8.5 12",
            "Europe;IPE;IPE240;mm;I 240 120 6.2 9.8 15",
            "Europe;IPE;IPE300;mm;I 300 150 7.1 10.7 15",
            "Europe;IPE;IPE400;mm;I 400 180 8.6 13.5 21",
            "Europe;HEA;HEA200;mm;I 190 200 6.5 10 18",
            "Europe;HEA;HEA300;mm;I 290 300 8.5 14 27",
            "Europe;HEB;HEB200;mm;I 200 200 9 15 18",
            "Europe;HEB;HEB300;mm;I 300 300 11 19 27",
            "Europe;UPE;UPE200;mm;U 200 80 6.0 11.0 13 0",
            "Europe;UPE;UPE300;mm;U 300 100 9.5 15.0 15 0",
            "Europe;L;L50X50X5;mm;L 50 50 5 5 7 3.5",
            "Europe;L;L80X80X8;mm;L 80 80 8 8 10 5",
            "Europe;L;L100X100X10;mm;L 100 100 10 10 12 6",
            "Europe;SHS;SHS100X100X5;mm;RHS 100 100 5 5 10 5",
            "Europe;SHS;SHS150X150X8;mm;RHS 150 150 8 8 20 12",
            "Europe;RHS;RHS200X100X6;mm;RHS 200 100 6 6 12 6",
            "Europe;CHS;CHS114.3X5;mm;CHS 114.3 5",
            "Europe;CHS;CHS168.3X6.3;mm;CHS 168.3 6.3",
            "Europe;CHS;CHS219.1X8;mm;CHS 219.1 8",

            "USA;W;W8X31;in;I 8.00 7.995 0.285 0.435 0.394",
            "USA;W;W10X33;in;I 9.73 7.96 0.290 0.435 0.500",
            "USA;W;W12X26;in;I 12.2 6.49 0.230 0.380 0.300",
            "USA;W;W14X22;in;I 13.7 5.00 0.230 0.335 0.400",
            "USA;C;C8X11.5;in;U 8.00 2.26 0.220 0.390 0.250 0",
            "USA;C;C10X15.3;in;U 10.0 2.60 0.240 0.436 0.250 0",
            "USA;L;L3X3X1/4;in;L 3 3 0.25 0.25 0.25 0.125",
            "USA;L;L4X4X1/2;in;L 4 4 0.5 0.5 0.375 0.25",
            "USA;HSS;HSS4X4X1/4;in;RHS 4 4 0.233 0.233 0.466 0.233",
            "USA;HSS;HSS6X4X1/4;in;RHS 6 4 0.233 0.233 0.466 0.233",
            "USA;HSS;HSS6X6X1/4;in;RHS 6 6 0.233 0.233 0.466 0.233",
            "USA;HSS;HSS4.500X0.237;in;CHS 4.5 0.220",
            "USA;HSS;HSS6.625X0.280;in;CHS 6.625 0.261",
        };

        /// <summary>
        /// Fills the registers from the section table: one register per region, holding one
        /// collection per family, holding the sections by title.
        /// </summary>
        void fillCatalogueCollection()
        {
            // The map is built in a local and assigned only after the loop. Until then mRegisters
            // keeps its earlier value rather than a half-filled one.
            var registers = new SortedDictionary<string, StructRegCollection>();
            foreach (string line in sSections)
            {
                // The fields are region, family, title, unit and shape, so f[0] to f[4] must exist
                // on every line.
                string[] f = line.Split(';');
                // Metres per unit. "in" gives 0.0254 and any other unit is taken as millimetres.
                // For example, W8X31's depth of 8.00 in becomes 0.2032 m, and 150UB14.0's depth of
                // 150 mm becomes 0.15 m.
                double unit = f[3] == "in" ? 0.0254 : 0.001;
                // RemoveEmptyEntries keeps repeated spaces from producing empty tokens. shape[0]
                // is the keyword and the rest are dimensions.
                string[] shape = f[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // One slot per dimension. For example, "I 150 75 5.0 7.0 8.0" gives 5 values.
                var dims = new double[shape.Length - 1];
                for (int i = 1; i < shape.Length; i++)
                    dims[i - 1] = double.Parse(shape[i], CultureInfo.InvariantCulture) * unit;
                // CreateShape chooses the class from the keyword and the dimension count. It
                // returns null for an unknown pair or a negative or non-finite dimension; a zero
                // dimension, such as the trailing 0 of the channels, passes.
                StructBaseProperties sbp = StructBaseProperties.CreateShape(shape[0], dims);
                // Lines that CreateShape rejects are left out of the catalogue without an error.
                if (sbp == null)
                    continue;
                sbp.Title = f[2];
                // Marks the section as a catalogue entry, so ToString gives the title as its
                // canonical text.
                sbp.mIsCatalogue = true;
                // The register for a region is created the first time one of its lines appears.
                if (!registers.TryGetValue(f[0], out StructRegCollection reg))
                    registers[f[0]] = reg = new StructRegCollection(f[0]);
                // Likewise, the family collection is created on first use within its region.
                if (!reg.profileList.TryGetValue(f[1], out StructPropCollection col))
                    reg.profileList[f[1]] = col = new StructPropCollection(f[1]);
                // Keyed by title. A second line with the same title in the same family replaces
                // the first.
                col.mSectLib[sbp.Title] = sbp;
            }
            mRegisters = registers;
        }
    }

    /// <summary>
    /// The section families of one catalogue region, by family name.
    /// </summary>
    internal class StructRegCollection
    {
        /// <summary>
        /// The region name as written in the table, such as "Europe".
        /// </summary>
        internal string mStrTitle;
        /// <summary>
        /// Families keyed by family name, such as "IPE" or "SHS".
        /// </summary>
        internal SortedDictionary<string, StructPropCollection> profileList = new SortedDictionary<string, StructPropCollection>();
        internal StructRegCollection(string title) { mStrTitle = title; }
    }

    /// <summary>
    /// The sections of one family, by title.
    /// </summary>
    internal class StructPropCollection
    {
        internal string mStrTitle;
        /// <summary>
        /// Sections keyed by catalogue title. CatalogueSections yields these values in key order.
        /// </summary>
        internal SortedDictionary<string, StructBaseProperties> mSectLib = new SortedDictionary<string, StructBaseProperties>();
        internal StructPropCollection(string title) { mStrTitle = title; }
    }
}
