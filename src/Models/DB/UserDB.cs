/*
 * Holds one remembered login row; SQLite assigns ID automatically on insert.
 */
using SQLite;

namespace DraveRen.Models.DB
{
    // Login ricordato sul dispositivo
    public class UserDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
