/*
 * Appends each formatted message as a line to a log file whose name gets a date and sequence
 * suffix, so HostServer.log becomes HostServer<yyMMdd>_1.log. Init must run first to pick that
 * name; before each write the file rolls over to a fresh name when it reaches a size limit or when
 * a lifetime has passed. When a hash algorithm is configured, a side file next to the log is
 * rewritten after every write with the time, the log path and the log's hash. Configuration
 * arrives through string properties that parse their values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SourceCode.Logging.Extension {
	public class FileExtension : BaseExtension {
		private string	baseLogFileName;
		/// <summary>
		/// Current file name with suffix, derived from baseLogFileName by ResetLogFileName; until
		/// Init runs it holds the raw configured name.
		/// </summary>
		private string	logFileName;
		private string	logFilePath;
		private bool	logFilePathIsRelative;
		/// <summary>
		/// Zero disables time-based rollover.
		/// </summary>
		private TimeSpan maxLifetimeSpan = new TimeSpan(0, 0, 0, 0);
		/// <summary>
		/// Starts at construction time and moves only when a time-based rollover happens, so the
		/// lifetime is measured from the last rollover, not from the last write.
		/// </summary>
		private DateTime logLastWrite = DateTime.Now;
		private string	logDateFormat = "yyyy-MM-dd HH:mm:ss";

		private string	hashAlgorithm;
		private string	hashFileName;
		/// <summary>
		/// True once something has been written since the current name was chosen; time rollover
		/// requires it, so an unused file is not replaced.
		/// </summary>
		private bool	fileDirty;
		/// <summary>
		/// Enabled by a non-empty HashAlgorithm and turned off for good if writing a hash fails.
		/// </summary>
		private bool	fileHash;

		/// <summary>
		/// Zero or less disables size-based rollover.
		/// </summary>
		private long	maxFileSizeKB;

		//----------------------------------------------------------------------
		public string LogFileName {
			get { return logFileName; }
			// Sets both names; the suffixed name is only computed at the next Init or rollover.
			set { baseLogFileName = logFileName = value; }
		}

		//----------------------------------------------------------------------
		public string LogFilePath {
			get { return logFilePath; }
			// Trailing backslashes are stripped. Null or empty values are ignored and the previous
			// path is kept.
			set { if (!string.IsNullOrEmpty(value)) logFilePath = value.TrimEnd(new char[1]{'\\'}); }
		}

		//----------------------------------------------------------------------
		public string LogFilePathIsRelative {
			get { return logFilePathIsRelative.ToString(); }
			// Expects "true" or "false"; when true the path is combined with the assembly's
			// directory.
			set { logFilePathIsRelative = Convert.ToBoolean(value); }
		}

		//----------------------------------------------------------------------
		public string QualifiedLogFileName {
			get { return Path.Combine(this.GetFullLogFilePath(), logFileName); }
		}

		//----------------------------------------------------------------------
		public string HashAlgorithm {
			get { return hashAlgorithm; }
			set { hashAlgorithm = value; fileHash = !string.IsNullOrEmpty(value); }
		}

		//----------------------------------------------------------------------
		public string MaxFileSizeKB {
			get { return maxFileSizeKB.ToString(); }
			set { maxFileSizeKB = Convert.ToInt64(value); }
		}

		//----------------------------------------------------------------------
		public string MaxLifetimeSpan {
			get { return String.Format("{0}:{1}:{2}:{3}", maxLifetimeSpan.Days, maxLifetimeSpan.Hours, maxLifetimeSpan.Minutes, maxLifetimeSpan.Seconds); }
			set {
				try {
					string			lifetimeString = value;
					string[]		lifetimeParts = lifetimeString.Split(new char[1]{':'});

					// Expects days:hours:minutes:seconds, so "1:0:0:0" is one day and "0:6:0:0"
					// six hours; a string with another number of parts keeps the previous value,
					// and unparsable numbers reset it to zero.
					if (lifetimeParts.Length == 4)
						maxLifetimeSpan = new TimeSpan(int.Parse(lifetimeParts[0]), int.Parse(lifetimeParts[1]), int.Parse(lifetimeParts[2]), int.Parse(lifetimeParts[3]));
				} catch {
					maxLifetimeSpan = new TimeSpan(0, 0, 0, 0);
				}
			}
		}

		//----------------------------------------------------------------------
		public string LogDateFormat {
			get { return logDateFormat; }
			set { logDateFormat = value; }
		}

		//----------------------------------------------------------------------
		public FileExtension() {
			// Defaults to the assembly's directory and HostServer.log until configured otherwise.
			this.LogFilePath = this.GetAssemblyPath();
			baseLogFileName = logFileName = "HostServer.log";
		}

		//----------------------------------------------------------------------
		public override bool Init() {
			this.ResetLogFileName();
			return true;
		}

		//----------------------------------------------------------------------
		protected override void LogMessage(MessageObject messageObject, string logStrMsg) {
			FileStream		fileStream = null;
			StreamWriter	streamWriter = null;

			try {
				// Size is checked before time, and both run before the file is opened, so after a
				// rollover the line goes to the new file.
				this.CheckFileSizeAndReset();
				this.CheckFileTimeSpanAndReset();
					
				// Append creates the file if it does not exist.
				fileStream = new FileStream(this.QualifiedLogFileName, FileMode.Append);
				streamWriter = new StreamWriter(fileStream);
				streamWriter.WriteLine(logStrMsg);

				fileDirty = true;
            } catch (Exception e) {
				Console.WriteLine("ERROR: " + this.GetType().ToString() + ": " + e.Message);
			} finally {
				if (streamWriter != null)
					streamWriter.Close();
				if (fileStream != null)
					fileStream.Close();
				// Runs in finally, so the hash file is refreshed even when the write failed.
				if (fileHash)
					this.CalcFileHash();
			}
		}

		//----------------------------------------------------------------------
		private void ResetLogFileName() {
			// The hash file name follows the new log name, and the new file starts as not yet
			// written.
			logFileName = this.TranslateFilename(this.GetFullLogFilePath(), baseLogFileName);
			hashFileName = this.GetHashFileName(this.QualifiedLogFileName);
			fileDirty = false;
		}

		//----------------------------------------------------------------------
		private void CheckFileSizeAndReset() {
			if (File.Exists(this.QualifiedLogFileName) && maxFileSizeKB > 0) {
				FileInfo		fileInfo = new FileInfo(this.QualifiedLogFileName);
				// Integer division rounds down to whole kilobytes: with a limit of 2, a 2047-byte
				// file counts as 1 and keeps growing, and rollover happens once it reaches 2048
				// bytes.
				long			fileSize = fileInfo.Length / 1024;

				if (fileSize >= maxFileSizeKB)
					this.ResetLogFileName();
			}
		}

		//----------------------------------------------------------------------
		private void CheckFileTimeSpanAndReset() {
			DateTime nowTime = DateTime.Now;

			// Example: with a one-hour lifetime and logLastWrite at 10:00, the first write at or
			// after 11:00 moves to a new file, provided the current file exists and has been
			// written since its name was chosen.
			if (File.Exists(this.QualifiedLogFileName) && maxLifetimeSpan.TotalSeconds > 0 && fileDirty && nowTime >= logLastWrite.Add(maxLifetimeSpan)) {
				this.ResetLogFileName();
				logLastWrite = nowTime;
			}
		}

		//----------------------------------------------------------------------
		private bool CalcFileHash() {
			FileStream		fileStream = null;
			StreamWriter	streamWriter = null;

			try {
				// The whole log file is hashed each time, and the side file is opened with
				// FileMode.Create, so it holds only the latest line.
				string		hash = LoggerHash.HashFile(this.StringToHashAlgorithm(hashAlgorithm), this.QualifiedLogFileName);
				string		logDateString = DateTime.Now.ToString(logDateFormat);
				// Produces one quoted CSV line: "time","log path","hash".
				string		hashString = String.Format("\"{0}\",\"{1}\",\"{2}\"", logDateString, this.QualifiedLogFileName, hash);

				fileStream = new FileStream(hashFileName, FileMode.Create);
				streamWriter = new StreamWriter(fileStream);
				streamWriter.WriteLine(hashString);
			} catch (Exception) {
				// A failure stops hashing for the rest of this instance's life.
				fileHash = false;
			} finally {
				if (streamWriter != null)
					streamWriter.Close();
				if (fileStream != null)
					fileStream.Close();
			}
			return true;
		}

		//----------------------------------------------------------------------
		private string GetHashFileName(string filePath) {
			string		fileName = hashAlgorithm;
			string		qualifiedName = filePath;
			int			extIdx = qualifiedName.LastIndexOf(".");

			// Cuts at the last dot of the path only when it is not the first character, then
			// appends the algorithm name, so "app_1.log" with "MD5" becomes "app_1.MD5".
			if (extIdx > 0)
				qualifiedName = qualifiedName.Substring(0, extIdx);
			qualifiedName += "." + fileName;
			return qualifiedName;
		}

		//----------------------------------------------------------------------
		private string TranslateFilename(string filePath, string fileName) {
			string		baseLogFile = fileName;
			string		logFileExt = "";
			int			logFileExtIDX = fileName.LastIndexOf(".");

			// A dot at position zero, as in ".log", is kept as part of the base name, leaving no
			// extension.
			if (logFileExtIDX > 0) {
				baseLogFile = fileName.Substring(0, logFileExtIDX);
				logFileExt = fileName.Substring(logFileExtIDX, fileName.Length-logFileExtIDX);
			}

			string		newFileName = "";
			int			logFileNumber = 1;
			// The counter starts at 1 and rises until no file with that name exists in the
			// directory, so if today's _1 and _2 files exist the result ends in _3; the current
			// day is read each time a name is built.
			do {
				newFileName = baseLogFile + DateTime.Now.ToString("yyMMdd_") + logFileNumber.ToString() + logFileExt;
				logFileNumber++;
			} while (File.Exists(Path.Combine(filePath, newFileName)));
			return newFileName;
		}

		//----------------------------------------------------------------------
		public HashAlgorithm StringToHashAlgorithm(string hashAlgorithmString) {
			HashAlgorithm		algorithm = new CRC32();

			// Matches case-insensitively after trimming; any unrecognized name falls back to
			// CRC32.
			switch (hashAlgorithmString.ToUpper().Trim()) {
				case "CRC32": break;
				case "MD5": algorithm = new MD5CryptoServiceProvider(); break;
				case "SHA1": algorithm = new SHA1CryptoServiceProvider(); break;
			}
			return algorithm;
		}

		//----------------------------------------------------------------------
		private string GetAssemblyPath() {
			string		assemblyPath = Assembly.GetExecutingAssembly().Location;

			assemblyPath = Path.GetDirectoryName(assemblyPath);
			return assemblyPath;
		}

		//----------------------------------------------------------------------
		private string GetFullLogFilePath() {
			string		fullPath;

			// Evaluated on each call, so changes to the path settings take effect at the next name
			// computation.
			if (logFilePathIsRelative)
				fullPath = Path.Combine(GetAssemblyPath(), logFilePath);
			else
				fullPath = logFilePath;
			return fullPath;
		}
	}
}
