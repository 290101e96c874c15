/*
 * Persists metric records as JSON lines in size-limited files and serves the finished files back
 * for sending. InitializeMetricStoreAsync must run before any store call: it creates the working
 * and to-send directories, then opens a writer, resuming the newest working file if that file is
 * under the limit. StoreMetricAsync appends one line under a semaphore and rotates to a new file
 * when the next line would pass the limit. Each file that is rotated out is moved to the to-send
 * directory. GetStoredMetrics reads those files and remembers each one it read fully, so later
 * calls skip it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Models;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Properties;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics
{
	public sealed class MetricStore : IMetricStore, IDisposable
	{
		private const int ByteMultiplier = 1024;
		private const byte NewlineBytes = 1;

		private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
		/// <summary>
		/// Both paths are resolved once, when the type is first used, from the plugin data
		/// directory and from settings.
		/// </summary>
		private static readonly string s_MetricPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), Settings.Default.MetricsDirectoryPath);
		private static readonly string s_MetricToSendPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), Settings.Default.MetricsDirectoryPath, Settings.Default.MetricToSendDirectoryName);

		/// <summary>
		/// Full paths of to-send files already returned by GetStoredMetrics, which later reads
		/// exclude.
		/// </summary>
		private readonly HashSet<string> _filesToDelete = new ();
		/// <summary>
		/// Serializes rotation and writing, so concurrent StoreMetricAsync calls cannot interleave
		/// lines or rotate the same file twice.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new (1, 1);
		private readonly IPluginLogger _logger;
		
		private FileStream _currentFileStream = null!;
		private StreamWriter _writer = null!;
		private string? _currentFilePath;
		private long _maxFileSizeBytes;

		public MetricStore(IPluginLogger logger)
		{
			_logger = logger;
			// The setting is in kilobytes, so 100 gives 102400 bytes. The cast to long keeps the
			// product from overflowing int.
			_maxFileSizeBytes = Settings.Default.MetricMaxFileSizeKB * (long)ByteMultiplier;
		}

		public async Task InitializeMetricStoreAsync()
		{
			try
			{
				if (!Directory.Exists(s_MetricPath))
				{
					Directory.CreateDirectory(s_MetricPath);
				}

				if (!Directory.Exists(s_MetricToSendPath))
				{
					Directory.CreateDirectory(s_MetricToSendPath);
				}

				await OpenLastMetricsFileAsync();
			}
			catch (Exception ex)
			{
				_logger.LogError("Fail to create metrics directories:", ex);
			}
		}

		public void Dispose()
		{
			_writer?.Dispose();
			_currentFileStream?.Dispose();
			_semaphore.Dispose();
		}

		public Task<List<MetricLog>> GetStoredMetrics()
		{
			// Enumeration is lazy, so the files are actually listed while ReadMetricsAsync
			// iterates, inside its try.
			var metricFiles = Directory.EnumerateFiles(s_MetricToSendPath, "metrics_*.log");
			metricFiles = metricFiles.Where(metricFileName => !_filesToDelete.Contains(metricFileName));
			return ReadMetricsAsync(metricFiles);
		}

		public async Task StoreMetricAsync(MetricLog metric)
		{
			string metricString = JsonConvert.SerializeObject(metric);

			// Serialization happens before the wait, so only the file work is held under the
			// semaphore.
			await _semaphore.WaitAsync();
			try
			{
				await ChangeFileIfRequiredAsync(metricString);
				await _writer.WriteLineAsync(metricString);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		private async Task<List<MetricLog>> ReadMetricsAsync(IEnumerable<string> metricFiles)
		{
			var result = new List<MetricLog>();
			try
			{
				foreach (string metricFileName in metricFiles)
				{
					// ReSharper disable once UsingStatementResourceInitialization
					using (FileStream stream = new FileStream(metricFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
						{
							while (!reader.EndOfStream)
							{
								string? line = await reader.ReadLineAsync();
								if (string.IsNullOrWhiteSpace(line))
								{
									continue;
								}

								// A malformed line, such as one cut short by a crash, is skipped.
								MetricLog? metricLog;
								try
								{
									metricLog = JsonConvert.DeserializeObject<MetricLog>(line);
								}
								catch (JsonException)
								{
									continue;
								}

								if (metricLog is null)
								{
									continue;
								}

								result.Add(metricLog);
							}
						}
					}

					// This is reached only after every line of the file has been read. A file
					// whose read throws stays unmarked and is read again on the next call.
					_filesToDelete.Add(metricFileName);
				}
			}
			catch (Exception)
			{
				// Any error ends the whole read, and the records gathered so far are still
				// returned.
				_logger.LogError("Не удалось получить метрики из локальных файлов.");
			}

			return result;
		}

		private async Task ChangeFileIfRequiredAsync(string metricString)
		{
			// The UTF-8 byte count of the line plus one for the newline. For example, a
			// 60-character ASCII record counts as 61.
			int metricLength = Utf8NoBom.GetByteCount(metricString) + NewlineBytes;

			if (IsMetricFileReachedMaxSize(metricLength))
			{
				await ChangeLogFileAsync();
			}
		}

		private bool IsMetricFileReachedMaxSize(int metricLength)
		{
			if (metricLength > _maxFileSizeBytes)
			{
				// A single record larger than the limit raises _maxFileSizeBytes to its size, so
				// an empty file can still take it instead of rotating again on every write.
				_maxFileSizeBytes = metricLength;
			}

			// This check relies on AutoFlush, which pushes each line to the stream so that Length
			// counts the written bytes. Example: with a limit of 102400 and a file at 102350, a
			// 61-byte line gives 102411, so the file rotates first.
			return _currentFileStream.Length + metricLength > _maxFileSizeBytes;
		}

		private async Task ChangeLogFileAsync()
		{
			// The writer and stream are closed before the new file opens, so this handle does not
			// block the move of this file in OpenFileAsync.
			_writer.Dispose();
			_currentFileStream.Dispose();

			await CreateNewFileAsync();
		}

		private async Task OpenLastMetricsFileAsync()
		{
			var directoryInfo = new DirectoryInfo(s_MetricPath);
			// Sorted from oldest to newest by last write, so the final entry is the file to
			// resume.
			var existingMetrics = directoryInfo.EnumerateFiles("metrics_*.log").OrderBy(file => file.LastWriteTimeUtc).ToList();

			if (existingMetrics.Count == 0)
			{
				await CreateNewFileAsync();
				return;
			}

			FileInfo lastMetricFile = existingMetrics.Last();
			// A newest file that is still under the limit is reopened for appending and taken off
			// the list. Every other leftover file is moved on for sending.
			if (lastMetricFile.Length < _maxFileSizeBytes)
			{
				await OpenFileAsync(lastMetricFile.Name, FileMode.Append);

				existingMetrics.RemoveAt(existingMetrics.Count - 1);
			}
			else
			{
				await CreateNewFileAsync();
			}

			await MoveMissedMetricFilesAsync(existingMetrics);
		}

		private async Task MoveMissedMetricFilesAsync(List<FileInfo> existingMetrics)
		{
			foreach (FileInfo metricFile in existingMetrics)
			{
				await MoveMetricToSendDirectoryAsync(metricFile.FullName);
			}
		}

		private async Task CreateNewFileAsync()
		{
			// Named from local time to the millisecond, and matching the metrics_*.log pattern
			// used to find files again.
			string newFileName = $"metrics_{DateTime.Now:yyyyMMdd_HHmmss_fff}.log";
			await OpenFileAsync(newFileName, FileMode.Create);
		}

		private async Task OpenFileAsync(string fileName, FileMode fileMode)
		{
			// On rotation the previous file, already closed, goes to the to-send directory. At
			// start-up there is no previous path, so nothing moves.
			if (!string.IsNullOrWhiteSpace(_currentFilePath))
			{
				await MoveMetricToSendDirectoryAsync(_currentFilePath);
			}

			_currentFilePath = Path.Combine(s_MetricPath, fileName);
			_currentFileStream = new FileStream(_currentFilePath, fileMode, FileAccess.Write, FileShare.Read);
			_writer = new StreamWriter(_currentFileStream, Encoding.UTF8) { AutoFlush = true };
		}

		private async Task MoveMetricToSendDirectoryAsync(string actualFilePath)
		{
			string fileName = Path.GetFileName(actualFilePath);
			string moveDestination = Path.Combine(s_MetricToSendPath, fileName);
			await MoveWithRetryAsync(actualFilePath, moveDestination);
		}

		private static async Task MoveWithRetryAsync(string sourceFile, string destinationFile, int attempts = 5)
		{
			// With the default five attempts, an IOException is retried after waits of 50, 100,
			// 150 and 200 ms. The fifth failure fails the filter and propagates, and any other
			// exception propagates at once.
			for (int i = 0; ; i++)
			{
				try
				{
					File.Move(sourceFile, destinationFile);
					break;
				}
				catch (IOException) when (i + 1 < attempts)
				{
					await Task.Delay(50 * (i + 1)); // 50, 100, 150, …
				}
			}
		}
	}
}
