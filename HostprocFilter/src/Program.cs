/*
 * Filters the zip files found in HostprocDir. Each entry is read line by line in sections, and
 * only records whose two-character code at a section-specific column appears in KeepSuppliers are
 * kept. The entries that still hold records are zipped again under the same name into FilteredDir,
 * and the source zip is moved to OriginalDir. Main checks the configuration and fills the static
 * fields that DoWork and ProcessFile read, so it must run first. Once any zip has been processed,
 * a helper executable beside this program is started and awaited. The program returns 0, or -1 on
 * a configuration error or exception.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Ionic.Zip;
using NLog;
using CydeRex.Settings;

namespace CydeRex
{
	class Program
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();
		private static SqlConnectionStringBuilder _appDb = null;
		/// <summary>
		/// The codes are compared exactly and case-sensitively against the trimmed field taken from
		/// each record.
		/// </summary>
		private static List<string> _supplierIds = null;
		private static string _hostprocDir = null;
		private static string _originalDir = null;
		private static string _filteredDir = null;

		static int Main(string[] args)
		{
			try
			{
				using (ConsoleApp app = new ConsoleApp(args))
				{
					// Only allow one instance
					if (!app.AcquireMutex())
						return -1;

					// we should not be on a stoe
					if (Licensing.StoreType == StoreType.StoreSystem)
					{
						_log.Info($"HostprocFilter only works for InstallType 'SS' or 'HQ'");
						return -1;
					}

					// A missing KeepSuppliers key throws here and is handled by the catch in Main;
					// blanks between and around the codes are discarded.
					_supplierIds = ConfigurationManager.AppSettings["KeepSuppliers"].Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
					// A value such as "," or " , " splits into nothing and ends up here.
					if (_supplierIds.Count == 0)
					{
						_log.Error($"No supplier ids configured in 'KeepSuppliers' config file entry");
						return -1;
					}
					_log.Debug($"KeepSuppliers: '{ConfigurationManager.AppSettings["KeepSuppliers"]}'");

					// Directory.Exists returns false for null, so a missing key also fails with
					// this error.
					_hostprocDir = ConfigurationManager.AppSettings["HostprocDir"];
					if (!Directory.Exists(_hostprocDir))
					{
						_log.Error($"Configured HostprocDir '{_hostprocDir}' not found");
						return -1;
					}
					_originalDir = ConfigurationManager.AppSettings["OriginalDir"];
					if (!Directory.Exists(_originalDir))
					{
						_log.Error($"Configured OriginalDir '{_originalDir}' not found");
						return -1;
					}
					_filteredDir = ConfigurationManager.AppSettings["FilteredDir"];
					if (!Directory.Exists(_filteredDir))
					{
						_log.Error($"Configured FilteredDir '{_filteredDir}' not found");
						return -1;
					}

					_appDb = new SqlConnectionStringBuilder();
					_appDb.PersistSecurityInfo = true;
					_appDb.ConnectionString = App.Instance.Connection.AppConnectString;

					return DoWork();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, null);
				return -1;
			}
		}

		private static int DoWork()
		{
			// If opening the connection fails, the exception reaches Main's catch and the run
			// returns -1 before any zip is touched.
			using (var appDbConn = new SqlConnection(_appDb.ConnectionString))
			{
				appDbConn.Open();

				DirectoryInfo di = new DirectoryInfo(_hostprocDir);
				// The files are processed in name order, for example a.zip before b.zip.
				List<FileSystemInfo> files = di.GetFileSystemInfos("*.zip").OrderBy(x => x.Name).ToList();
				_log.Debug($"{files.Count} new files found");
				if (files.Count == 0)
					return 0;

				int count = 0;
				foreach (FileSystemInfo file in files)
				{
					ProcessFile(file);
					count++;
				}
				_log.Debug($"{count} files processed");

				// The helper runs only after at least one zip has been filtered and moved.
				if (count > 0)
				{
					// run the hostproc program
					string appLocation = Assembly.GetEntryAssembly().Location;
					string baseDir = Path.GetDirectoryName(appLocation);
					// The helper is looked up in the directory of the entry assembly, not the
					// current directory.
					string hostprocExe = Path.Combine(baseDir, "WELVANIX_Hostproc.exe");
					if (!File.Exists(hostprocExe))
					{
						_log.Warn($"{hostprocExe} not found");
					}
					else
					{
						_log.Debug($"running {hostprocExe}");
						using (Process p = new Process())
						{
							p.StartInfo = new ProcessStartInfo(hostprocExe);
							p.Start();
							// The call blocks until the helper exits, and its exit code is
							// ignored, so DoWork still returns 0.
							p.WaitForExit();
						}
					}
				}
			}
			return 0;
		}

		private static string GetFilteredEntryPath(string entryName)
		{
			// FilteredDir is normalised to a full path ending in exactly one separator. This way
			// the prefix test cannot match a sibling folder such as "Filtered2" when the directory
			// is "Filtered".
			string baseDir = Path.GetFullPath(_filteredDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
			// Example: with FilteredDir C:\out, the entry "..\x.txt" resolves to C:\x.txt, which
			// lacks the "C:\out\" prefix. The exception leaves the source zip in HostprocDir.
			if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				throw new Exception($"Zip entry '{entryName}' resolves outside '{_filteredDir}'");
			return fullPath;
		}

		private static void ProcessFile(FileSystemInfo f)
		{
			string zipFile = null;
			List<string> zipFiles = new List<string>();
			_log.Debug($"Processing {f.FullName}:");

			// read all files from zip file
			using (ZipFile z = ZipFile.Read(f.FullName))
			{
				foreach (ZipEntry ze in z.Entries)
				{
					// These counters cover one whole entry and decide whether its output file is
					// kept. The section counters below decide whether each section is written.
					int fileKeptRecords = 0;
					int fileDroppedRecords = 0;
					string prodcat = null;
					// Each entry is written under FilteredDir by its own name; every entry's file
					// that keeps records goes into the zip created below.
					zipFile = GetFilteredEntryPath(ze.FileName);
					using (StreamWriter to = File.CreateText(zipFile))
					{
						_log.Debug($"filtering to {zipFile}");
						using (MemoryStream m = new MemoryStream())
						{
							ze.Extract(m);
							// Extract leaves the stream positioned at its end, so it is rewound
							// before reading.
							m.Seek(0, SeekOrigin.Begin);
							using (var r = new StreamReader(m))
							{
								string line = null;
								string section = null;
								string headerLine = null;
								StringBuilder sectionData = new StringBuilder();
								int keptSectionRecords = 0;
								int droppedSectionRecords = 0;
								while ((line = r.ReadLine()) != null)
								{
									if (line.StartsWith("*HEADER"))
									{
										// flush the section
										if (section != null)
										{
											// A section with a blank name is written whole, even
											// if it has no records.
											if (section.Trim() == "")
											{
												// write records as is
												to.Write(sectionData.ToString());
											}
											else if (keptSectionRecords > 0)
											{
												to.Write(sectionData.ToString());
												_log.Debug($"kept {keptSectionRecords:n0}, skipped {droppedSectionRecords:n0} from {headerLine}");
											}
											else
											{
												_log.Debug($"skipped empty filtered section {headerLine}");
											}
											// The buffer is cleared only after a flush, so the new
											// header starts an empty section.
											sectionData.Clear();
										}

										// append this line
										sectionData.AppendLine(line);

										// append the secondline we now know is there
										line = r.ReadLine();
										// A header takes two lines. The second line holds the
										// section name in 1-based columns 36 to 49, for example
										// "LOAD  ITEM" padded to 14 characters.
										sectionData.AppendLine(line);

										// work out this section
										section = line.Substring(35, 14);
										headerLine = line;

										// reset counters
										keptSectionRecords = 0;
										droppedSectionRecords = 0;
									}
									else if (line.StartsWith("*TRAILER"))
									{
										// flush the last section as *HEADER does, then write the
										// terminating record(s) and return
										if (section != null && (section.Trim() == "" || keptSectionRecords > 0))
											to.Write(sectionData.ToString());
										// The two trailer lines are written directly and the loop
										// ends, so any lines after them in the entry are ignored.
										to.WriteLine(line);
										line = r.ReadLine();
										to.WriteLine(line);
										break;
									}
									else if (line.StartsWith("*DATA"))
									{
										// we always append these lines to the current section
										sectionData.AppendLine(line);
									}
									else
									{
										// decide what to do with this
										switch (section.Trim())
										{
											// These section names keep every record and count it
											// as kept.
											case "":
											case "ADDRPLCATCLS":
											case "ADDRPLMDSECL":
											case "ADDRPLPRODNT":
											case "LOAD  PRODNT":
											case "REMOVEPRODNT":
												// always keep - append the line to the current section
												sectionData.AppendLine(line);
												fileKeptRecords++;
												keptSectionRecords++;
												break;
											case "ADDRPLITEM":
											case "LOAD  ITEM":
											case "REMOVEITEM":
												// 32:2,2
												prodcat = line.Substring(31, 2).Trim();
												if (_supplierIds.Contains(prodcat))
												{
													sectionData.AppendLine(line);
													fileKeptRecords++;
													keptSectionRecords++;
												}
												else
												{
													fileDroppedRecords++;
													droppedSectionRecords++;
												}
												break;
											case "ADDRPLFCOST":
											case "LOAD  FCOST":
											case "REMOVEFCOST":
												// 22:2,2
												prodcat = line.Substring(21, 2).Trim();
												if (_supplierIds.Contains(prodcat))
												{
													sectionData.AppendLine(line);
													fileKeptRecords++;
													keptSectionRecords++;
												}
												else
												{
													fileDroppedRecords++;
													droppedSectionRecords++;
												}
												break;
											case "ADDRPLCSTBRK":
											case "LOAD  CSTBRK":
											case "REMOVECSTBRK":
											case "ADDRPLALLOW":
											case "LOAD  ALLOW":
											case "REMOVEALLOW":
												//59:2,2
												prodcat = line.Substring(58, 2).Trim();
												if (_supplierIds.Contains(prodcat))
												{
													sectionData.AppendLine(line);
													fileKeptRecords++;
													keptSectionRecords++;
												}
												else
												{
													fileDroppedRecords++;
													droppedSectionRecords++;
												}
												break;
											case "ADDRPLFPRICE":
											case "ADDRPLFFSPRICE":
											case "LOAD  FPRICE":
												//63:2,2
												prodcat = line.Substring(62, 2).Trim();
												if (_supplierIds.Contains(prodcat))
												{
													sectionData.AppendLine(line);
													fileKeptRecords++;
													keptSectionRecords++;
												}
												else
												{
													fileDroppedRecords++;
													droppedSectionRecords++;
												}
												break;
											default:
												// An unknown name stops the whole run through Main's
												// catch, and the source zip stays in HostprocDir.
												throw new Exception($"Unknown section '{section}'");
										}
									}
								}
							}
						}
					}

					_log.Debug($"kept {fileKeptRecords:n0}, skipped {fileDroppedRecords:n0} for entire file {zipFile}");
					// Header, *DATA and trailer lines are not counted, so an entry with no kept
					// records is removed even though those lines were written.
					if (fileKeptRecords == 0)
					{
						// no point in keeping file that have nothing left
						_log.Warn($"deleting {zipFile} because all records were skipped");
						File.Delete(zipFile);
					}
					else
						zipFiles.Add(zipFile);

				}
			}

			// if we wrote any data, write to to new zip file
			if (zipFiles.Count > 0)
			{
				// save the zip archive to _filteredDir
				string destFile = Path.Combine(_filteredDir, Path.GetFileNameWithoutExtension(f.Name) + ".zip");
				// Any existing zip of the same name is deleted first, so the new archive replaces
				// the earlier output.
				if (File.Exists(destFile))
				{
					_log.Warn($"delete {destFile} before re-zipping");
					File.Delete(destFile);
				}
				_log.Debug($"zipping to {destFile}");
				using (ZipFile zip = new ZipFile(destFile))
				{
					zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
					// In DotNetZip, -1 turns off parallel deflate for every entry.
					zip.ParallelDeflateThreshold = -1;
					foreach (string file in zipFiles)
						zip.AddFile(file, "");
					zip.Save();
				}

				// delete the files
				foreach (string file in zipFiles)
					File.Delete(file);
			}

			// move the original file to _orignalDir
			string destOriginalPath = Path.Combine(_originalDir, f.Name);
			// An existing copy is never overwritten.
			if (File.Exists(destOriginalPath))
			{
				// dont overwrite, add a counter to make it unique
				int counter = 1;
				// Example: if x.zip and x.zip.1 already exist, the file is saved as x.zip.2.
				while (File.Exists($"{destOriginalPath}.{counter:g0}"))
					counter++;
				destOriginalPath = $"{destOriginalPath}.{counter:g0}";
				
			}
			// The move removes the zip from HostprocDir, so the next run does not process it
			// again.
			File.Move(f.FullName, destOriginalPath);
			_log.Debug($"saved original file to {destOriginalPath}");
		}
	}
}
