// Stands in for the catalogue server's media hosts: Smooth Streaming manifests (with a PlayReady header) and blank PNG thumbnails.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace MediaApiServer
{
    public static class SmoothManifest
    {
        public const string PlayReadySystemId = "9A04F079-9840-4286-AB92-E65BE0885F95";
        private const long TicksPerSecond = 10000000;
        private const long ChunkTicks = 2 * TicksPerSecond;

        /// <summary>
        /// Video levels in ascending bitrate: some within 720x480, some larger, the top ones above
        /// every network's bitrate cap.
        /// </summary>
        private static readonly int[][] VideoLevels =
        {
            new[] { 350000, 480, 272 },
            new[] { 700000, 640, 360 },
            new[] { 1000000, 720, 480 },
            new[] { 1400000, 848, 480 },
            new[] { 2200000, 1280, 720 },
            new[] { 3500000, 1920, 1080 }
        };

        public static string Build(ProductionData production, string licenceUrl)
        {
            long duration = (long)(production.Duration * TicksPerSecond);
            var chunks = new StringBuilder();
            int count = 0;
            for (long t = 0; t < duration; t += ChunkTicks)
            {
                chunks.Append("<c d=\"").Append(Math.Min(ChunkTicks, duration - t)).Append("\"/>");
                count++;
            }
            var xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            xml.AppendFormat(CultureInfo.InvariantCulture, "<SmoothStreamingMedia MajorVersion=\"2\" MinorVersion=\"0\" TimeScale=\"{0}\" Duration=\"{1}\">\n", TicksPerSecond, duration);
            xml.AppendFormat(CultureInfo.InvariantCulture,
                "<StreamIndex Type=\"video\" Name=\"video\" Chunks=\"{0}\" QualityLevels=\"{1}\" MaxWidth=\"1920\" MaxHeight=\"1080\" DisplayWidth=\"1920\" DisplayHeight=\"1080\" Url=\"QualityLevels({{bitrate}})/Fragments(video={{start time}})\">\n",
                count, VideoLevels.Length);
            for (int i = 0; i < VideoLevels.Length; i++)
            {
                xml.AppendFormat(CultureInfo.InvariantCulture,
                    "<QualityLevel Index=\"{0}\" Bitrate=\"{1}\" FourCC=\"H264\" MaxWidth=\"{2}\" MaxHeight=\"{3}\" CodecPrivateData=\"00000001674D40{4:X2}00000000168EE388\"/>\n",
                    i, VideoLevels[i][0], VideoLevels[i][1], VideoLevels[i][2], 0x0D + i * 5);
            }
            xml.Append(chunks).Append("\n</StreamIndex>\n");
            xml.AppendFormat(CultureInfo.InvariantCulture,
                "<StreamIndex Type=\"audio\" Index=\"0\" Name=\"audio\" Language=\"fin\" Chunks=\"{0}\" QualityLevels=\"1\" Url=\"QualityLevels({{bitrate}})/Fragments(audio={{start time}})\">\n",
                count);
            xml.Append("<QualityLevel Index=\"0\" Bitrate=\"128000\" FourCC=\"AACL\" SamplingRate=\"44100\" Channels=\"2\" BitsPerSample=\"16\" PacketSize=\"4\" AudioTag=\"255\" CodecPrivateData=\"1210\"/>\n");
            xml.Append(chunks).Append("\n</StreamIndex>\n");
            if (production.Media == "playready")
            {
                xml.Append("<Protection>\n<ProtectionHeader SystemID=\"").Append(PlayReadySystemId).Append("\">")
                   .Append(PlayReadyHeader(production.Id, licenceUrl)).Append("</ProtectionHeader>\n</Protection>\n");
            }
            xml.Append("</SmoothStreamingMedia>\n");
            return xml.ToString();
        }

        /// <summary>
        /// A PlayReady Object in Base64: one rights-management header record (UTF-16 WRMHEADER)
        /// with a key id made from the production id and the licence URL.
        /// </summary>
        public static string PlayReadyHeader(string productionId, string licenceUrl)
        {
            string kid = Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(productionId)));
            string header = "<WRMHEADER xmlns=\"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader\" version=\"4.0.0.0\"><DATA><PROTECTINFO>" +
                            "<KEYLEN>16</KEYLEN><ALGID>AESCTR</ALGID></PROTECTINFO><KID>" + kid + "</KID><LA_URL>" +
                            SecurityElement.Escape(licenceUrl) + "</LA_URL></DATA></WRMHEADER>";
            byte[] record = Encoding.Unicode.GetBytes(header);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(10 + record.Length);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write((short)record.Length);
            writer.Write(record);
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    public static class Png
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        /// <summary>A blank grey 8-bit greyscale PNG of the given size.</summary>
        public static byte[] Blank(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[width + 1];
                for (int x = 1; x <= width; x++)
                {
                    row[x] = 0x60;
                }
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            byte[] number = new byte[4];
            WriteBigEndian(number, 0, (uint)data.Length);
            png.Write(number, 0, 4);
            png.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            WriteBigEndian(number, 0, crc ^ 0xFFFFFFFF);
            png.Write(number, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
