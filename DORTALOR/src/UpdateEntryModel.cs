/*
 * Describes one pending update entry for display: its id, name, folder, auto-update flag, and
 * either a list of changed files or release notes. The display flags and the folder label are
 * worked out on every read from the stored values. Navigation files are left out of the shown list
 * once there are more than 300 of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api.Model;
using DORTALOR.Helpers;

namespace DORTALOR
{
    public class UpdateEntryModel : ObservableObject
    {
        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Shown relative to the application folder, with that folder's own name in front and a
        /// trailing backslash. For example, base "…\Minion\" and stored "…\Minion\Bots\A" give
        /// "Minion\Bots\A\", while the base folder itself gives "Minion\". The stored path must be
        /// set before reading, because the getter passes it to Path.GetRelativePath.
        /// </summary>
        public string FolderPath
        {
            get
            {                
                // Trims the trailing separator so that DirectoryInfo.Name returns the folder's own
                // name.
                var baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var rootFolderName = new DirectoryInfo(baseDir).Name;
                var relativePath = Path.GetRelativePath(baseDir, _FolderPath);
                if (relativePath != ".")
                {
                    return Path.Combine(rootFolderName, relativePath) + "\\";

                }
                else
                {
                    return rootFolderName + "\\";
                }
                
            }
            set { _FolderPath = value; }
        }
        private string _FolderPath;
        public bool AutoUpdate { get; set; }
        /// <summary>
        /// True only when more than 300 changed files have "Navigation" in their folder path
        /// (case-sensitive); a null list counts as false.
        /// </summary>
        public bool NavFilesOmitted
        {
            get
            {
                if (_ChangedFiles != null)
                {
                    return _ChangedFiles.Where(f => f.FolderPath.Contains("Navigation")).Count() > 300;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the stored list as it is, null included, unless navigation files are omitted;
        /// then a new filtered list is built on every read.
        /// </summary>
        public List<MinionFile> ChangedFilesToDisplay
        {
            get
            {
                if (NavFilesOmitted)
                {
                    return _ChangedFiles.Where(f => !f.FolderPath.Contains("Navigation")).ToList();
                }
                else
                {
                    return _ChangedFiles;
                }
            }
        }
        private List<MinionFile> _ChangedFiles = null;
        public List<MinionFile> ChangedFiles
        {
            get { return _ChangedFiles; }
            set { _ChangedFiles = value; }
        }
        public bool ShowFiles { get { return ChangedFiles != null && ChangedFiles.Count() > 0; } }
        /// <summary>
        /// Checkboxes appear only for entries that have files and a non-zero ID.
        /// </summary>
        public bool ShowCheckboxes { get { return ChangedFiles != null && ChangedFiles.Count() > 0 && ID != 0; } }

        public string ReleaseNotes { get; set; }
        public bool ShowReleaseNotes { get { return ReleaseNotes != null && ReleaseNotes.Length > 0; } }

        public bool UpdateNav 
        { 
            get { return _UpdateNav; }
            set { _UpdateNav = value; }
        }
        private bool _UpdateNav = true;

        /// <summary>
        /// Used for file-based entries; release notes stay null.
        /// </summary>
        public UpdateEntryModel(int id, string name, string folderpath, bool autoupdate, List<MinionFile>? changedFiles = null)
        {
            ReleaseNotes = null;
            ID = id;
            Name = name;
            FolderPath = folderpath;
            AutoUpdate = autoupdate;
            ChangedFiles = changedFiles;
        }
        /// <summary>
        /// Used for note-based entries; ChangedFiles stays null, so ShowFiles and ShowCheckboxes
        /// read false.
        /// </summary>
        public UpdateEntryModel(int id, string name, string folderpath, bool autoupdate, string? releaseNotes = null)
        {
            ID = id;
            Name = name;
            FolderPath = folderpath;
            AutoUpdate = autoupdate;
            ReleaseNotes = releaseNotes;
        }

        /// <summary>
        /// Counts the navigation files: 350 of them give "350 …", or "0/350 …" when UpdateNav is
        /// off. An entry without a file list gets an empty label.
        /// </summary>
        public string NavFilesOmittedLabel
        {
            get
            {
                if (_ChangedFiles != null)
                {
                    if (UpdateNav)
                    {
                        return _ChangedFiles.Where(f => f.FolderPath.Contains("Navigation")).Count().ToString() + " Navigation files will updated";
                    } else
                    {
                        return "0/" + _ChangedFiles.Where(f => f.FolderPath.Contains("Navigation")).Count().ToString() + " Navigation files will updated";
                    }
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
