/*
 * Models a lazily read folder tree with tri-state check boxes for picking folders to scan. Each
 * node starts with one placeholder child whose DirectoryPath is null. Expanding the node, or
 * AddCheckedFolders reaching it, replaces that placeholder with the sub-folders read from disk.
 * Checking a node walks down through the loaded children and then back up, where each parent
 * becomes true, false or null from its real children. GetSelectedFolders turns the tree into the
 * shortest list of paths, and AddCheckedFolders restores a saved list into it.
 */
using System.IO;
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// A folder in the scan folder picker. Sub-folders are read when the node is first expanded
    /// (or when AddCheckedFolders needs them); until then a placeholder child keeps the node
    /// expandable. Checking a node checks its sub-folders; a parent with mixed children shows
    /// the indeterminate state (null).
    /// </summary>
    public class DirectoryModel : BindableBase
    {
        private readonly DirectoryModel _footerModel;
        private readonly bool _showHiddenFiles;
        private bool? _isChecked = false;
        private bool _isExpanded;
        private bool _childrenLoaded;

        public DirectoryModel(bool isRoot, bool showHiddenFiles) : this(null, null, isRoot, showHiddenFiles)
        {
        }

        /// <summary>
        /// footerModel, when given, is listed after the sub-folders once they are read.
        /// </summary>
        public DirectoryModel(DirectoryModel parentModel, DirectoryModel footerModel, bool isRootNode, bool showHiddenFiles)
        {
            Parent = parentModel;
            _footerModel = footerModel;
            IsRootNode = isRootNode;
            _showHiddenFiles = showHiddenFiles;
            Children.Add(Placeholder);
        }

        private DirectoryModel()
        {
        }

        /// <summary>
        /// Each read gives a new node with no path, so every filter on DirectoryPath != null skips
        /// it.
        /// </summary>
        private static DirectoryModel Placeholder => new();

        public string Name { get; set; }
        public string DirectoryPath { get; set; }
        public bool IsRootNode { get; }
        public DirectoryModel Parent { get; }
        public ObservableCollection<DirectoryModel> Children { get; } = new();

        public bool? IsChecked
        {
            get => _isChecked;
            set => SetIsChecked(value, updateChildren: true, updateParent: true);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (SetProperty(ref _isExpanded, value) && value)
                {
                    LoadChildren();
                }
            }
        }

        /// <summary>
        /// Checks this folder and every listed folder below it, reading the folders on the way.
        /// Paths compare without case and trailing separators.
        /// </summary>
        public void AddCheckedFolders(List<string> folders)
        {
            if (folders == null || folders.Count == 0 || string.IsNullOrEmpty(DirectoryPath))
            {
                return;
            }

            string own = Normalize(DirectoryPath);
            // An exact match checks the node and, through IsChecked, everything below it, so the
            // deeper listed paths need no visit.
            if (folders.Any(f => string.Equals(Normalize(f), own, StringComparison.OrdinalIgnoreCase)))
            {
                IsChecked = true;
                return;
            }

            // The separator keeps a sibling with a longer name out. For own "C:\Users" the prefix
            // is "C:\Users\": "C:\Users\me" starts with it and "C:\Users2" does not. A root such
            // as "C:\" already ends with a separator.
            string prefix = own.EndsWith(Path.DirectorySeparatorChar) ? own : own + Path.DirectorySeparatorChar;
            if (!folders.Any(f => Normalize(f).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            LoadChildren();
            // Only real folders are visited, and a folder that lies on no listed path returns at
            // once, so only branches leading to a listed path are read from disk.
            foreach (var child in Children.Where(c => c.DirectoryPath != null).ToList())
            {
                child.AddCheckedFolders(folders);
            }
        }

        /// <summary>
        /// The checked folders at the top of each checked branch: a checked folder stands for all
        /// of its sub-folders.
        /// </summary>
        public IEnumerable<string> GetSelectedFolders()
        {
            // Example: root null, child A true, and child B null with grandchild C true gives A
            // and C; unchecked nodes add nothing.
            if (IsChecked == true)
            {
                return new[] { DirectoryPath };
            }

            return IsChecked == null
                ? Children.Where(c => c.DirectoryPath != null).SelectMany(c => c.GetSelectedFolders()).ToList()
                : Enumerable.Empty<string>();
        }

        private void LoadChildren()
        {
            // Reads at most once. The flag is set before reading, so a folder that fails to read
            // stays empty and is not read again.
            if (_childrenLoaded || string.IsNullOrEmpty(DirectoryPath))
            {
                return;
            }

            _childrenLoaded = true;
            Children.Clear();
            foreach (var directory in ReadSubDirectories())
            {
                // New children copy only a true parent state, so under an indeterminate or
                // unchecked parent they start unchecked. The field is set directly, which skips
                // the parent update.
                Children.Add(new DirectoryModel(this, null, false, _showHiddenFiles)
                {
                    Name = directory.Name,
                    DirectoryPath = directory.FullName,
                    _isChecked = _isChecked == true
                });
            }

            if (_footerModel != null)
            {
                Children.Add(_footerModel);
            }
        }

        private IEnumerable<DirectoryInfo> ReadSubDirectories()
        {
            try
            {
                // With hidden folders shown, the mask is zero and every folder passes; otherwise
                // any folder marked Hidden or System is left out.
                var hidden = _showHiddenFiles ? (FileAttributes)0 : FileAttributes.Hidden | FileAttributes.System;
                return new DirectoryInfo(DirectoryPath).EnumerateDirectories()
                    .Where(d => (d.Attributes & hidden) == 0)
                    .OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // An unchanged value stops here, which also ends the walk up and down the tree.
            if (!SetProperty(ref _isChecked, value, nameof(IsChecked)))
            {
                return;
            }

            // Null is never pushed down, since children keep their own states. Children get
            // updateParent false, so the parent is recomputed once after all of them rather than
            // once per child.
            if (updateChildren && value.HasValue)
            {
                foreach (var child in Children.Where(c => c.DirectoryPath != null))
                {
                    child.SetIsChecked(value, updateChildren: true, updateParent: false);
                }
            }

            if (updateParent)
            {
                Parent?.UpdateFromChildren();
            }
        }

        private void UpdateFromChildren()
        {
            // Example: children true, true, false give the states true and false, so this node
            // becomes null; children that are all true give true.
            var states = Children.Where(c => c.DirectoryPath != null).Select(c => c.IsChecked).Distinct().ToList();
            SetIsChecked(states.Count == 1 ? states[0] : null, updateChildren: false, updateParent: true);
        }

        private static string Normalize(string path)
        {
            string full = path.Trim().Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string trimmed = full.TrimEnd(Path.DirectorySeparatorChar);
            // Alternate separators are converted first. Trailing separators are then dropped
            // unless that leaves nothing or a bare drive: "C:\Users\" becomes "C:\Users", while
            // "C:\" and "/" stay as they are.
            return trimmed.Length == 0 || trimmed.EndsWith(Path.VolumeSeparatorChar) ? full : trimmed;
        }
    }
}
