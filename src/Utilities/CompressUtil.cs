/*
 * Compresses and decompresses byte arrays in memory with SharpZipLib's deflater and inflater
 * streams, and output from DeflateBuffer is what InflateBuffer reads back. Each call builds and
 * closes its own streams, so calls share no state. A pair of sbyte/byte copy helpers and two test
 * methods run a round trip through these methods. Two further entry points only throw.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;


namespace Connectivity.Library.Common.Utilities
{
    public class CompressUtil
    {
        #region legacy methods

        const int BufferSize = 65000;

        private static byte[] CopyBuffer(sbyte[] inputBuf)
        {
            byte[] buffer = new byte[inputBuf.Length];
            // Buffer.BlockCopy copies raw bytes, so each sbyte becomes the byte with the same bit
            // pattern, e.g. -1 becomes 255. Its count is in bytes, which equals the element count
            // because both types are one byte wide.
            Buffer.BlockCopy(inputBuf, 0, buffer, 0, inputBuf.Length);
            return buffer;
        }

        private static sbyte[] CopyBuffer(byte[] inputBuf)
        {
            sbyte[] buffer = new sbyte[inputBuf.Length];
            // This is the reverse mapping, so 200 comes back as -56 and 255 as -1.
            Buffer.BlockCopy(inputBuf, 0, buffer, 0, inputBuf.Length);

            return buffer;
        }
        #endregion

        public static byte[] DeflateBuffer(byte[] inputBuf)
        {
            byte[] buf = null;
            MemoryStream ms = null;
            DeflaterOutputStream dos = null;

            try
            {
                ms = new MemoryStream();
                dos = new DeflaterOutputStream(ms);

                // A null inputBuf throws at inputBuf.Length before anything is written.
                dos.Write(inputBuf, 0, inputBuf.Length);
                // Finish has to run before the memory stream is read, so the deflater writes its
                // remaining compressed data and end of stream; otherwise ToArray could miss the
                // tail.
                dos.Finish();
                dos.Flush();

                // The bytes are taken here, before the finally block closes the deflater stream.
                buf = ms.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dos != null)
                    dos.Close();
            }

            return buf;
        }

        public static byte[] InflateBuffer(byte[] inputBuf)
        {
            byte[] buf = null;
            MemoryStream decompressStream = null;
            MemoryStream ms = null;
            InflaterInputStream iis = null;

            try
            {
                decompressStream = new MemoryStream(inputBuf);
                iis = new InflaterInputStream(decompressStream);
                ms = new MemoryStream();

                long sizeTotal = 0;
                // Decompressed data is read in 4000-byte chunks and appended to ms until Read
                // returns 0. For example, 9000 bytes of output arrive as 4000, 4000 and 1000.
                byte[] decomp = new byte[4000];
                int size;
                while ((size = iis.Read(decomp, 0, 4000)) > 0)
                {
                    ms.Write(decomp, 0, size);
                    sizeTotal += size;
                }
                ms.Flush();

                buf = ms.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Both streams are closed even when inflation throws partway, e.g. on input that
                // is not deflated data.
                if (iis != null)
                    iis.Close();

                if (ms != null)
                    ms.Close();
            }

            return buf;
        }

        #region testing

        [Obsolete("** remove immediately **")]
        public static void TestCopyBuffer(byte[] buf)
        {
            // Converts the array to sbyte and back, then compares element by element. It returns
            // at the first mismatch and otherwise falls through, so the caller gets no result
            // either way.
            sbyte[] signedBuf = CopyBuffer(buf);
            byte[] roundTripBuf = CopyBuffer(signedBuf);
            for (long j = 0; j < roundTripBuf.Length; j++)
            {
                if (roundTripBuf[j] != buf[j])
                {
                    return;
                }
            }
        }

        [Obsolete("** remove immediately **")]
        public static void Test()
        {
            const int size = 2048;
            try
            {
                // Reads a fixed input file in 2048-byte chunks into memory and round-trips it
                // through DeflateBuffer and InflateBuffer. It then writes the inflated bytes to a
                // second file. Any exception, such as a missing file, is caught below and printed
                // to the console.
                using (System.IO.FileStream fs = new System.IO.FileStream(@"c:\temp\test.txt", System.IO.FileMode.Open))
                {

                    int readCount;
                    byte[] data = new byte[size];
                    MemoryStream memStream = new MemoryStream();

                    while ((readCount = fs.Read(data, 0, size)) != 0)
                    {
                        memStream.Write(data, 0, readCount);
                    }

                    memStream.Position = 0;
                    byte[] buffer = memStream.ToArray();

                    memStream.Close();
                    fs.Close();
                    
                    TestCopyBuffer(buffer);
                    byte[] deflatedBuffer = DeflateBuffer(buffer);
                    byte[] inflatedBuffer = InflateBuffer(deflatedBuffer);
                    deflatedBuffer = null;

                    long j;

                    // The scan stops at the first index where the inflated bytes differ from the
                    // original.
                    for (j = 0; j < inflatedBuffer.Length; j++)
                    {
                        if (inflatedBuffer[j] != buffer[j])
                        {
                            break;
                        }
                    }


                    System.IO.FileStream outFile = new System.IO.FileStream(@"c:\temp\test-out.txt", System.IO.FileMode.Create);
                    outFile.Write(inflatedBuffer, 0, inflatedBuffer.Length);
                    outFile.Close();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(exc.Message);
            }
        }
        #endregion

        /// <summary>
        /// No longer supported, used InflateBuffer instead
        /// </summary>
        [Obsolete("use InflateBuffer")]
        public static byte[] ExplodeBuffer(byte[] inputBuf)
        {

            // This always throws, whatever the input.
            throw new Exception("Connectivity.Content.UtilEx.CompressUtil.ExplodeBuffer unsupported, use InflateBuffer");
        }

        /// <summary>
        /// No longer supported, used DeflateBuffer instead
        /// </summary>
        [Obsolete("use DeflateBuffer")]
        public static byte[] ImplodeBuffer(byte[] inputBuf)
        {
            // This always throws, whatever the input.
            throw new Exception("Connectivity.Content.UtilEx.CompressUtil.ImplodeBuffer unsupported, use DeflateBuffer");
        }

    }
}
