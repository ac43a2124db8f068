/*
 * Loads a DFU firmware package, a zip archive, into memory. Both Load overloads open a stream over
 * the archive and hand it to LoadFromStream. LoadFromStream reads manifest.json, follows its
 * application entry to the bin and dat file names, and stores their bytes in Data and InitPacket.
 * Specific outcomes such as a missing manifest or file come back as distinct result values. Any
 * exception thrown along the way is caught in Load and reported as DownloadFailed, even when the
 * bytes were already in memory.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Jalvarex.Lib.Services
{
    public class DfuFirmware : IDfuFirmware
    {
        public byte[] InitPacket { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Wraps the in-memory archive bytes in a stream; a corrupt zip throws inside
        /// LoadFromStream and ends up as DownloadFailed.
        /// </summary>
        public async Task<DfuStreamZipResult> Load(byte[] firmwareFile)
        {
            try
            {
                using (MemoryStream zipStream = new MemoryStream(firmwareFile))
                {
                    return await LoadFromStream(zipStream);
                }
            }
            catch
            {
                return DfuStreamZipResult.DownloadFailed;
            }
        }

        /// <summary>
        /// Creates a new HttpClient for each call and streams the archive straight from the URL;
        /// cancelling the token also ends as DownloadFailed, not as a separate result.
        /// </summary>
        public async Task<DfuStreamZipResult> Load(string url, CancellationToken cancel)
        {
            try
            {
                using (var client = new HttpClient())
                using (var zipStream = await client.GetStreamAsync(url, cancel))
                {
                    return await LoadFromStream(zipStream);
                }
            }
            catch
            {
                return DfuStreamZipResult.DownloadFailed;
            }
        }

        private async Task<DfuStreamZipResult> LoadFromStream(Stream zipStream)
        {
            var zip = new System.IO.Compression.ZipArchive(zipStream, System.IO.Compression.ZipArchiveMode.Read);
            var entry = zip.GetEntry("manifest.json");
            if (entry == null)
                return DfuStreamZipResult.NoManifest;

            // Deserialization errors are turned into InvalidManifest here, so they don't reach the
            // outer catch that reports DownloadFailed.
            var strManifest = await new StreamReader(entry.Open()).ReadToEndAsync();
            DfuManifest manifest;
            try
            {
                manifest = JsonConvert.DeserializeObject<DfuManifest>(strManifest);
            }
            catch (System.Exception)
            {
                return DfuStreamZipResult.InvalidManifest;
            }

            if (manifest.Manifest?.Application == null)
                return DfuStreamZipResult.TypeNotFound;

            // "-" stands in for a null file name, because GetEntry throws on null; a name absent
            // from the archive yields null and then FileNotFound.
            entry = zip.GetEntry(manifest.Manifest?.Application?.BinFile ?? "-");
            if (entry == null)
                return DfuStreamZipResult.FileNotFound;
            Data = new BinaryReader(entry.Open()).ReadBytes((int)entry.Length);

            // Data has already been replaced at this point, so a missing dat file returns
            // FileNotFound with Data from this package and InitPacket left from any earlier load.
            entry = zip.GetEntry(manifest.Manifest?.Application?.DatFile ?? "-");
            if (entry == null)
                return DfuStreamZipResult.FileNotFound;
            InitPacket = new BinaryReader(entry.Open()).ReadBytes((int)entry.Length);

            return DfuStreamZipResult.Success;
        }
    }


    class DfuManifestApplication
    {
        [JsonProperty("bin_file")]
        public string BinFile { get; set; }

        [JsonProperty("dat_file")]
        public string DatFile { get; set; }
    }

    class DfuManifestContent
    {
        [JsonProperty("application")]
        public DfuManifestApplication Application { get; set; }
    }

    class DfuManifest
    {
        [JsonProperty("manifest")]
        public DfuManifestContent Manifest { get; set; }
    }

}
