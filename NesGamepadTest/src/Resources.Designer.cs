using System;
using Microsoft.SPOT;
namespace NesGamepadTest
{
    internal partial class Resources
    {
        private static System.Resources.ResourceManager manager;
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (manager == null)
                {
                    manager = new System.Resources.ResourceManager("NesGamepadTest.Resources", typeof(Resources).Assembly);
                }
                return manager;
            }
        }
        internal static Font GetFont(FontResources id) { return (Font)ResourceUtility.GetObject(ResourceManager, id); }
        [Serializable]
        internal enum FontResources : short
        {
            small = 13070,
            NinaB = 18060,
        }
    }
}
