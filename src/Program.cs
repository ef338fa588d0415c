/*
 * Entry point: creates a SQLHandler and runs its interactive console session.
 */
namespace SQLF
{
    class Program
    {
        static void Main(string[] args)
        {
            SQLHandler sqlh = new SQLHandler();
            sqlh.Execute();
        }
    }
}
