/*
 * Selects the hash algorithm whose member name is passed to the external tool.
 */
namespace RedCheck.Hashing.Cpverify
{
    public enum HashAlgorithm
    {
        GR3411 = 0,
        GR3411_2012_256 = 1,
        GR3411_2012_512 = 2
    }
}
