namespace Galvalia.ViewModels
{
    /// <summary>
    /// Unit cost mode (mydbinit.modecout): 0 weighted average cost (pamp), 1 last purchase price.
    /// </summary>
    public enum Modecout
    {
        Mc_Pamp = 0,
        Mc_Dernpa = 1
    }
}
