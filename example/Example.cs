#:project ../src/Hashing.Cpverify.csproj
// Run from the folder that holds cpverify.exe: dotnet run ../example/Example.cs FILE [ALGORITHM]
using RedCheck.Hashing.Cpverify;

HashAlgorithm algorithm = args.Length > 1 ? Enum.Parse<HashAlgorithm>(args[1]) : HashAlgorithm.GR3411_2012_256;
try {
    var hasher = new Hasher();
    Console.WriteLine(hasher.GetHashString(args[0], algorithm));
} catch (Exception ex) {
    Console.Error.WriteLine(ex.Message);
    return 1;
}
return 0;
