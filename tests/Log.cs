using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Counts the entries of an error log, to see that a call logged its failure.</summary>
static class Log
{
    public const string Err = "C://ACI8000//ERR.txt";
    public static int Kayit() => Kayit(Err, "HATASI!");
    public static int Kayit(string dosya, string isaret) =>
        File.Exists(dosya) ? File.ReadAllLines(dosya).Count(satir => satir.Contains(isaret)) : 0;
}
