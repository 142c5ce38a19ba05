using SelveVik.AD.Shared;
using System;

namespace DecryptExample
{
    /// <summary>
    /// Decrypts a value that the hub encrypted with the connector's key:
    /// dotnet run --project examples/DecryptExample -- CIPHER_TEXT KEY
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DecryptExample CIPHER_TEXT KEY");
                return 2;
            }

            Console.WriteLine(CryptoHelper.Decrypt(args[0], args[1]));
            return 0;
        }
    }
}
