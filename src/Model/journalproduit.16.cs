namespace Galvalia.Model
{
    public partial class journalproduit
    {
    }
}
