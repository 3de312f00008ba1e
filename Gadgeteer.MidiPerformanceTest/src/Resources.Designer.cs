namespace Gadgeteer.MidiPerformanceTest {
    using System;
    
    
    internal class Resources {
        
        private static System.Resources.ResourceManager manager;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if ((manager == null)) {
                    manager = new System.Resources.ResourceManager("Gadgeteer.MidiPerformanceTest.Resources", typeof(Resources).Assembly);
                }
                return manager;
            }
        }
        
        /// <summary>
        /// Looks up a localized resource of type Microsoft.SPOT.Font.
        /// </summary>
        internal static Microsoft.SPOT.Font GetFont(Resources.FontResources id) {
            object obj = Microsoft.SPOT.ResourceUtility.GetObject(ResourceManager, id);
            return ((Microsoft.SPOT.Font)(obj));
        }
        
        [global::System.Serializable()]
        internal enum FontResources : short {
            
            small = 13070,
            
            NinaB = 18060,
        }
    }
}
