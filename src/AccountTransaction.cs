namespace ConsolidatorPlugin
{
   /// <summary>
   /// One item of the Credit/RequestTransactions reply; names match the JSON as they stand.
   /// </summary>
   internal class AccountTransaction
   {
      public string AgencyName      { get; set; }
      public string LocatorCode     { get; set; }
      public string TravellerName   { get; set; }
      public string TransactionDesc { get; set; }
      public TransactionAmount Amount { get; set; }
   }

   internal class TransactionAmount
   {
      public decimal Value    { get; set; }
      public string  Currency { get; set; }
   }
}
