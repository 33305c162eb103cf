/*
 * Tracks a position within one color's image paths and resolves it to the current path.
 */
using System.Collections.Generic;

namespace Galvalia.Views
{
    public class ColorGallery
    {
        public string ColorName { get; set; }
 
        public int CurrentImageIndex { get; set; } = 0;
         
        public List<string> ImagesPaths { get; set; } = new();
 
        public string CurrentImagePath
        {
            get
            {
                // An empty list or out-of-range index yields null instead of throwing; index 3
                // with three paths gives null.
                if (ImagesPaths.Count > 0 && CurrentImageIndex >= 0 && CurrentImageIndex < ImagesPaths.Count)
                {
                    return ImagesPaths[CurrentImageIndex];
                }
                return null;                 
            }
        }
    }
}
