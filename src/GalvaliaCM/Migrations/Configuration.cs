
/*
 * Empty internal class whose constructor does nothing; it holds no state.
 */
namespace GalvaliaCM.Migrations
{
        internal class Configuration
        {
            public Configuration()
            {
        }
    }
}
