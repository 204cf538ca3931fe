namespace Dali.Logic
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Linq;
  using System.IO;

  using AutoMapper;

  using NLog;
  using Dali.Data;
  using Dali.Common;
  using Lorsalix.App.Common;
  using Dali.Repository;
  using System.Runtime.Remoting;
  using RenleLio;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Builds the list of device XML files that can be linked to controllers, using file names of the
  /// form IP or IP_line.
  /// </summary>
  internal class WizardFilesHelper
  {
    // All files that can be processed
    public IList<DALIXmlFile> Files;

    // Files and their control IDs extracted form filenames
    public IDictionary<int, DALIXmlFile> FilePaths;

    // Unprocessed files)
    public IList<FileInfo> UnprocessedFiles;

    public WizardFilesHelper()
    {
      Files = new List<DALIXmlFile>();
      FilePaths = new Dictionary<int, DALIXmlFile>();
      UnprocessedFiles = new List<FileInfo>();
    }

    /// <summary>
    /// Returns false only when the folder does not exist; files that match no controller go to
    /// UnprocessedFiles instead of failing the scan.
    /// </summary>
    public bool ScanFiles(string directoryPath)
    {
      if (System.IO.Directory.Exists(directoryPath))
      {
        // Select all XML files in folder
        var dirInfo = new DirectoryInfo(directoryPath);
        var allFiles = dirInfo.GetFiles("*.xml");

        // Filter unused files (don't point to a specific location)
        var usedFiles = Dali.Data.ControllerInfo.GetXMLFilesUsed();
        // Files already referenced by a controller are dropped by exact name, so one file is never
        // linked to a second controller.
        allFiles = allFiles.Where(fileInfo => !usedFiles.Contains(fileInfo.Name)).ToArray();

        // Each scan appends to Files and UnprocessedFiles without clearing them, so repeated scans
        // on one instance keep earlier results.
        foreach (var file in allFiles)
        {
          DaliLine line;

          // Extract controller information
          var controller = ExtractControllerInfo(file, out line);
          if (controller != null)
          {
            // Extract ECGs
            var ecGs = ExtractECGs(file.FullName);

            // Create DALI file link
            var alreadyAdded = Files.Count(xmlFile => xmlFile.ControllerId == controller.ControllerId && xmlFile.Line == line) > 0;
            if (!alreadyAdded)
            {
              var daliFile = new DALIXmlFile
                               {
                                 FilePath = file.Name,
                                 ControllerId = controller.ControllerId,
                                 Line = line,
                                 Devices = ecGs
                               };

              Files.Add(daliFile);
            }
          }
          else
            UnprocessedFiles.Add(file);
        }

        return true;
      }

      return false;
    }

    // Match unlocked controllers to Dali files extracted from the given folder.
    public bool TryFind(IList<ControllerInfo> controllers, string directoryPath)
    {
      ScanFiles(directoryPath);
      foreach (var controller in controllers)
      {
        var search = Files.Where(xmlFile => xmlFile.ControllerId == controller.ControllerId);
        foreach (var found in search)
        {
          // Any line other than A is written to file B.
          if (found.Line == DaliLine.A)
            controller.DeviceDataFileA = found.FilePath;
          else
            controller.DeviceDataFileB = found.FilePath;

          controller.Save();
        }
      }

      return true;
    }

    // Match filename to controller IP
    private ControllerInfo ExtractControllerInfo(FileInfo file, out DaliLine line)
    {
      // http://stackoverflow.com/questions/106179/regular-expression-to-match-dns-hostname-or-ip-address
      string patternIP = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
      Regex ip = new Regex(patternIP);

      string fileName = Path.GetFileNameWithoutExtension(file.Name);

      string[] devices = fileName.Split(new string[] { "_" }, StringSplitOptions.None);
      string controllerIP = devices.Length > 0 ? devices[0] : string.Empty;

      // Line A only if the line number of line A is written after the ip; otherwise Line B.
      line = devices.Length > 1 && devices[1] == Convert.ToString((int)DaliLine.A) ? DaliLine.A : DaliLine.B;

      if (ip.IsMatch(controllerIP))
      {
        var controller = ControllerInfo.FindByIPAddress(controllerIP);
        return controller;
      }

      return null;
    }

    // Extract information stored in file.
    private ECGs ExtractECGs(string xmlPath)
    {
      // Extract device data from .xml files
      ECGs machineData = new ECGs();
      machineData = machineData.PageHomeLoad(xmlPath);

      return machineData;
    }
  }

  /// <summary>
  /// Links one XML file to a controller line together with the devices read from it.
  /// </summary>
  internal class DALIXmlFile
  {
    public int ControllerId { get; set; }

    public DaliLine Line { get; set; }

    public string FilePath { get; set; }

    public ECGs Devices { get; set; }
  }
}
