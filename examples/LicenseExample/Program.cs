/*
 * Checks one licence file: LicenseManager.FromFile loads it, each licence field is printed, and
 * the exit code tells whether the licence is valid.
 */
using System;
using Galmevex.Licensing;

namespace Galmevex.Licensing.Example
{
    /// <summary>
    /// Loads the licence file named on the command line and prints what the library makes of it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly one argument is accepted; anything else prints the usage and returns 2.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: LicenseExample.exe <licence file>");
                return 2;
            }
            var license = LicenseManager.FromFile(args[0]);
            Console.WriteLine("Valid:      {0}", license.IsValid);
            if (!license.IsValid)
                Console.WriteLine("No valid licence: the file is missing, unsigned or not signed by the licence key.");
            // The fields are printed even for an invalid licence, as the library gives them.
            Console.WriteLine("Product:    {0}", license.ProductId);
            Console.WriteLine("Name:       {0}", license.RegisteredName);
            Console.WriteLine("Company:    {0}", license.RegisteredCompany);
            Console.WriteLine("Serial:     {0}", license.SerialNumber);
            Console.WriteLine("Purchased:  {0:yyyy-MM-dd}", license.PurchaseDate);
            Console.WriteLine("Licences:   {0}", license.LicenseCount);
            Console.WriteLine("Expires:    {0:yyyy-MM-dd}", license.ExpiryDate);
            // Expiry is checked against today's local date; it does not change the exit code,
            // which depends on IsValid alone.
            Console.WriteLine("Expired:    {0}", license.IsExpired(DateTime.Today));
            return license.IsValid ? 0 : 1;
        }
    }
}
