/*
 * Describes a user account: its names, status and type, a read-only existence flag, and operations
 * that update or delete it through a Database.
 */
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.UI.Authentication
{
    public interface IUserly
    {
        string Name { get; set; }
        string LongName {get; set;}
        bool IsExist { get; }
        UserStatus status { get; set; }
        UserType UType { get; }
        void Update(Database db);
        void Delete(Database db);
    }
}
