using System;
using System.Collections.Generic;
using System.Windows;


namespace Galvalia
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        #region Public fields

        /// <summary>
        /// Static, so every instance shares one cache, keyed by source Uri, for the life of the
        /// application.
        /// </summary>
        public static Dictionary<Uri, ResourceDictionary> _sharedDictionaries = new Dictionary<Uri, ResourceDictionary>();

        #endregion Public fields

        #region Private fields

        private Uri _sourceUri;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Local member of the source uri
        /// </summary>
        public new Uri Source
        {
            get { return _sourceUri; }
            // The first instance for a Uri loads it and caches itself. Later instances merge the
            // cached dictionary instead of loading the file again. A null Uri throws from
            // ContainsKey.
            set
            {
                _sourceUri = value;

                // If this assembly is NOT already loaded...
                if (!_sharedDictionaries.ContainsKey(value))
                {
                    // Once loaded it will be cached in the static SharedResourceDictionary._sharedDictionaries
                    // 
                    // Load this uri and set the Base SharedResourceDictionary.Source for the caching

                    base.Source = value;
                    _sharedDictionaries.Add(value, this);
                }
                // Else This select the statically loaded dictionary and probably fires the event for multiple resources dictionaries
                else
                {
                        // Retrieve the cached ResourceDictionary and add it to the merged dictionaries
                        this.MergedDictionaries.Add(_sharedDictionaries[value]);
                }
            }
        }

        #endregion Public properties
    }
}
