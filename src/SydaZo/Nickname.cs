namespace SydaZo
{
    /// <summary>
    /// Nickname request values; this class does not enforce the noted length limits.
    /// </summary>
    public class Nickname
    {
        public string Username { get; set; } //Maximo 20 caracteres
        public string Password { get; set; } //Maximo 16 caracteres
        public string Nick { get; set; } //Maximo 32 caracteres
    }
}
