// Stand-in for Jotunn's AssetUtils: reads an asset bundle from an assembly's embedded resources.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly)
        {
            string resource = resourceAssembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(bundleName));
            return resource == null ? null : AssetBundle.LoadFromStream(resourceAssembly.GetManifestResourceStream(resource));
        }
    }
}
