namespace Galvalia
{
    /// <summary>
    /// One customer's balance: the customer's key (its name) and its balance, taken once per
    /// customer when a statement sums the balances of several customers.
    /// </summary>
    public class fi<TKey, TValue>
    {
        public fi(TKey key, TValue soldeClient)
        {
            Key = key;
            SoldeClient = soldeClient;
        }

        public TKey Key { get; set; }
        public TValue SoldeClient { get; set; }
    }
}
