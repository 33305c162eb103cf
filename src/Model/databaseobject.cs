/*
 * An empty model class whose only member is a parameterless constructor.
 */
namespace Galvalia.Model
{
    public class databaseobject
    {
        
        public databaseobject(){}
        
    }
}
