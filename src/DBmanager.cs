/*
 * Runs raw SQL against the database named by the SMS connection string, returning query rows as a
 * DataTable or a statement's affected-row count.
 */
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

public class DBmanager
{
    private string connectionString = ConfigurationManager.ConnectionStrings["SMS"].ConnectionString;

    public DataTable GetDataTable(string sql)
    {
        DataTable table = new DataTable();
        // The adapter builds its own connection from the string, and Fill opens and closes it.
        using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connectionString))
        {
            adapter.Fill(table);
        }
        return table;
    }
    public int ExecuteDML(string sql)
    {
        using (MySqlConnection connection = new MySqlConnection(connectionString))
        using (MySqlCommand command = new MySqlCommand(sql, connection))
        {
            connection.Open();
            return command.ExecuteNonQuery();
        }
    }
}
