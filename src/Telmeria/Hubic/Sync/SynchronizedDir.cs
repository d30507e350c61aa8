/*
 * Settings of one synchronized folder, with LocalPath empty until chosen and ExcludedFolders
 * naming excluded top-level folders; Save passes them to the path controller.
 */
using System.Collections.Generic;

namespace Telmeria.Hubic.Sync
{
    public class SynchronizedDir : IContainer
    {
        public string Name { get; set; }
        public string LocalPath { get; set; } = "";
        public bool IsActive { get; set; }
        public List<string> ExcludedFolders { get; set; } = new List<string>();

        public void Save()
        {
            Model.Instance.PathController.Save(this);
        }
    }
}
