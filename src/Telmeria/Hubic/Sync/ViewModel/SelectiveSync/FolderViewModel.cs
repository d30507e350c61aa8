/*
 * A node of the selective sync tree: its path, a nullable tick and its child nodes.
 */
using System.Collections.Generic;

namespace Telmeria.Hubic.Sync.ViewModel.SelectiveSync
{
    public class FolderViewModel
    {
        public string Path { get; set; }
        public bool? Activated { get; set; }
        public List<FolderViewModel> Children { get; set; } = new List<FolderViewModel>();
    }
}
