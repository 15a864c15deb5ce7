/*
 * Supplies the SQLiteConnection that DBContract fetches once through DependencyService.
 */
using SQLite;

namespace BririDor.Dependencias
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
