/*
 * Turns each recipe record into XML: its lowercased name, then three binary blobs parsed into
 * feature, iMate and material-link elements. ProcessRecord overrides the base loader and reads the
 * four columns in order from the shared input. It hands each blob to a parser that works on its
 * own in-memory reader. All three parsers share one layout: an ignored leading integer, a record
 * count, a per-record table of column byte sizes, then the values in that order.
 */
using System;
using System.IO;
using System.Xml;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    public class RecipeTable : AlfTableLoader2
    {
        public RecipeTable(int codePage) :
            base(codePage)
        {
        }

        /// <summary>
        /// Reads the record count and checks it against the size table that must follow, which
        /// alone needs count × columns × 4 bytes. For example, 10 records of 6 columns need 240
        /// bytes left in the stream. The long cast keeps that product from overflowing int, and a
        /// negative count is rejected before any array is sized.
        /// </summary>
        private static int ReadRecordsCount(BinaryReader reader, int columnsCount)
        {
            int recordsCount = reader.ReadInt32();
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (recordsCount < 0 || (long)recordsCount * columnsCount * sizeof(int) > remaining)
                throw new InvalidDataException("Invalid record count.");
            return recordsCount;
        }

        #region RecipeFeature

        private void ProcessRecipeFeatures(byte[] buffer, XmlNode node)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));

            // The first integer of the blob is read and discarded so that the record count is read
            // from offset 4.
            reader.ReadInt32();

            int recordsCount = ReadRecordsCount(reader, 6);

            // Every record's column sizes come before any values, so the whole size table is read
            // before the first record is decoded.
            int[,] colHeader = new int[recordsCount, 6];
            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
                for (int colIndex = 0; colIndex < 6; ++colIndex)
                    colHeader[recordIndex, colIndex] = reader.ReadInt32();

            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
            {
                XmlElement recordElem = XmlUtil.AddElement(node, "feature", "");

                // An integer column is read only when its declared size is 4; any other size
                // yields 0 and consumes nothing, so later columns stay aligned. String columns
                // read exactly their declared byte count, so a size of 0 gives an empty byte
                // array.
                int    idRecord     = colHeader[recordIndex, 0] == 4 ? reader.ReadInt32() : 0;
                String name         = BytesToString(reader.ReadBytes(colHeader[recordIndex, 1]));
                String refKey       = BytesToString(reader.ReadBytes(colHeader[recordIndex, 2]));
                String translation  = BytesToString(reader.ReadBytes(colHeader[recordIndex, 3]));
                int    flags        = colHeader[recordIndex, 4] == 4 ? reader.ReadInt32() : 0;
                int    idFeatureType= colHeader[recordIndex, 5] == 4 ? reader.ReadInt32() : 0;

                // Bit 0x40 sets isSimple and bit 0x80 sets hasThread; for example, flags 0xC0
                // (192) sets both, while 0x40 sets only isSimple. The raw flags value is also
                // written so other bits are kept.
                bool isSimple = (flags & 0x0040) != 0;
                bool hasThread = (flags & 0x0080) != 0;

                XmlUtil.AddAttribute(recordElem, "recordId",    idRecord.ToString());
                XmlUtil.AddAttribute(recordElem, "name",        name);
                XmlUtil.AddAttribute(recordElem, "refKey",      refKey);
                XmlUtil.AddAttribute(recordElem, "translation", translation);
                XmlUtil.AddAttribute(recordElem, "flags",       flags.ToString());
                XmlUtil.AddAttribute(recordElem, "featureType", idFeatureType.ToString());
                XmlUtil.AddAttribute(recordElem, "isSimple",    isSimple.ToString());
                XmlUtil.AddAttribute(recordElem, "hasThread",   hasThread.ToString());
            }
        }

        #endregion RecipeFeature

        #region RecipeImate

        private void ProcessRecipe_iMates(byte[] buffer, XmlNode node)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));

            // This blob uses the feature layout with four columns, and its leading integer is
            // skipped in the same way.
            reader.ReadInt32();

            int recordsCount = ReadRecordsCount(reader, 4);

            int[,] colHeader = new int[recordsCount, 4];
            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
                for (int colIndex = 0; colIndex < 4; ++colIndex)
                    colHeader[recordIndex, colIndex] = reader.ReadInt32();

            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
            {
                XmlElement recordElem = XmlUtil.AddElement(node, "imate", "");

                // These columns use the same size-driven reads as features, but there is no flags
                // or type column.
                int    idRecord     = colHeader[recordIndex, 0] == 4 ? reader.ReadInt32() : 0;
                String name         = BytesToString(reader.ReadBytes(colHeader[recordIndex, 1]));
                String refKey       = BytesToString(reader.ReadBytes(colHeader[recordIndex, 2]));
                String translation  = BytesToString(reader.ReadBytes(colHeader[recordIndex, 3]));

                XmlUtil.AddAttribute(recordElem, "recordId", idRecord.ToString());
                XmlUtil.AddAttribute(recordElem, "name", name);
                XmlUtil.AddAttribute(recordElem, "refKey", refKey);
                XmlUtil.AddAttribute(recordElem, "translation", translation);
            }
        }

        #endregion RecipeImate

        #region RecipeMaterialLink

        private void ProcessRecipeMaterialLink(byte[] buffer, XmlNode node)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));

            // This blob has three integer columns, so each value is read only when its size entry
            // is 4.
            reader.ReadInt32();

            int recordsCount = ReadRecordsCount(reader, 3);

            int[,] colHeader = new int[recordsCount, 3];
            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
                for (int colIndex = 0; colIndex < 3; ++colIndex)
                    colHeader[recordIndex, colIndex] = reader.ReadInt32();

            for (int recordIndex = 0; recordIndex < recordsCount; ++recordIndex)
            {
                XmlElement recordElem = XmlUtil.AddElement(node, "materialLink", "");

                int idRecord        = colHeader[recordIndex, 0] == 4 ? reader.ReadInt32() : 0;
                int idMaterial      = colHeader[recordIndex, 1] == 4 ? reader.ReadInt32() : 0;
                int flags           = colHeader[recordIndex, 2] == 4 ? reader.ReadInt32() : 0;

                // Only bit 0x0001 is decoded; for example, flags 5 gives usedByPart true, and
                // flags 4 gives false.
                bool usedByPart = (flags & 0x0001) != 0;

                XmlUtil.AddAttribute(recordElem, "recordId",    idRecord.ToString());
                XmlUtil.AddAttribute(recordElem, "idMaterial",  idMaterial.ToString());
                XmlUtil.AddAttribute(recordElem, "flags",       flags.ToString());
                XmlUtil.AddAttribute(recordElem, "usedByPart",  usedByPart.ToString());
            }
        }

        #endregion RecipeMaterialLink

        //WC_Recipe.Name
        //WC_Recipe.Features
        //WC_Recipe.iMates
        //WC_Recipe.Material-Index
        override protected void ProcessRecord(BinaryReader input, int [] intColSize, XmlNode node)
        {
            string name = BytesToString(input.ReadBytes(intColSize[0]));   // column 0 gives us the total number of bytes to read from the file
            name = name.ToLower();
            XmlUtil.AddElement(node, "name", name);

            XmlNode recordNode = XmlUtil.AddElement(node, "features", "");
            // Each blob is read in full from the outer stream before parsing, so the parser reads
            // only its own bytes. The outer reader then moves on by exactly the declared column
            // size, whatever the parser consumes.
            byte[] buffer = input.ReadBytes(intColSize[1]);
            ProcessRecipeFeatures(buffer, recordNode);

            recordNode = XmlUtil.AddElement(node, "imates", "");
            buffer = input.ReadBytes(intColSize[2]);
            ProcessRecipe_iMates(buffer, recordNode);

            // The material blob is the fourth column, so it must be read after the name, features
            // and iMates because the input is read in sequence.
            recordNode = XmlUtil.AddElement(node, "material-index", "");
            buffer = input.ReadBytes(intColSize[3]);
            ProcessRecipeMaterialLink(buffer, recordNode);
        }

    }
}
