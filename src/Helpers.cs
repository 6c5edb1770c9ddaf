/// <summary>
/// Unpacks a uint into 32 booleans, lowest bit first: 6 gives false, true, true, then all false.
/// </summary>
internal static class Helpers
{
    public static bool[] DeserializeUint(uint value)
    {
        var totalBits = 32;

        var results = new bool[totalBits];

        for (var i = 0; i < totalBits; i++)
        {
            results[i] = (value & 1) == 1;
            value = value >> 1;
        }

        return results;
    }
}
