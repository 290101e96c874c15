/*
 * Persists terminal credentials as indented UTF-8 JSON, without a byte order mark, in a single
 * file. Reads return null when the file is absent or holds invalid JSON, so callers treat both as
 * having no credentials. Saves write a sibling temporary file first and then move it into place,
 * so the target file holds either the old or the new content.
 */
using Newtonsoft.Json;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.TerminalAuth;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    public sealed class TerminalCredentialStore : ITerminalCredentialStore
    {
        public TerminalCredentialStore(string filePath, IPluginLogger logger)
        {
            _filePath = filePath;
            _logger = logger;
        }

        public async Task<TerminalCredentials> ReadAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!File.Exists(_filePath))
            {
                return null;
            }

            string json;
            using (var reader = new StreamReader(_filePath, Utf8NoBom))
            {
                json = await reader.ReadToEndAsync();
            }

            try
            {
                return JsonConvert.DeserializeObject<TerminalCredentials>(json);
            }
            catch (JsonException exception)
            {
                // Only the exception type is logged, not its message or the file text.
                _logger.LogError($"Terminal credentials file is corrupted. {exception.GetType().Name}");
                return null;
            }
        }

        public async Task SaveAsync(TerminalCredentials credentials, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // Creates any missing parent folders and does nothing when they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));

            // For example credentials.json is first written as credentials.json.tmp, overwriting
            // any leftover from an earlier save.
            var tempFilePath = _filePath + TempFileExtension;
            var json = JsonConvert.SerializeObject(credentials, Formatting.Indented);

            using (var writer = new StreamWriter(tempFilePath, false, Utf8NoBom))
            {
                await writer.WriteAsync(json);
            }

            if (File.Exists(_filePath))
            {
                // Replace swaps the temp file over the existing one and keeps no backup; Move
                // handles the first save, when there is no target to replace.
                File.Replace(tempFilePath, _filePath, null);
                return;
            }

            File.Move(tempFilePath, _filePath);
        }

        private const string TempFileExtension = ".tmp";
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
        private readonly string _filePath;
        private readonly IPluginLogger _logger;
    }
}
