using System;
using UnityEngine;

namespace Zalrania.App
{
    /// <summary>
    /// Marked Serializable so Unity can serialize these public fields by name.
    /// </summary>
    [Serializable]
    public class CloudBuildInfo
    {
        public string scmCommitId;
        public string scmBranch;
        public string buildNumber;
    }
}
