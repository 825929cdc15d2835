/*
 * Result of a nickname request: the nick plus a success flag.
 */
namespace SydaZo
{
    public class NicknameResponse
    {
        public string Nick { get; set; }
        public bool Success { get; set; }
    }
}
