/*
 * Runs a console client from the command line, with args giving host, port, user, password and one
 * SQL text in that order. It points KNmPauvr at the server and logs in. It then prints the login
 * data and the server date, runs the SQL, prints each result item and disposes the client.
 */
using System;
using KNmPauvrBD;

namespace KNmPauvrExample
{
    // Hace la parte de un cliente Delphi: conecta, ingresa, pide la fecha y ejecuta un SQL.
    // Uso: KNmPauvrExample.exe host puerto usuario clave sql
    public static class Program
    {
        public static void Main(string[] args)
        {
            var mServidor = new KNmPauvr();
            mServidor.Set_Appserver(args[0], args[1]);
            object mDataOut;
            string mTxtError;
            if (mServidor.ProgramLogin(new object[] { args[2], args[3] }, out mDataOut, out mTxtError) == 1)
            {
                Console.WriteLine("Error de ingreso: " + mTxtError);
                return;
            }
            Console.WriteLine("Ingreso: " + String.Join(", ", (object[])mDataOut));
            Console.WriteLine("Fecha del servidor: " + mServidor.BuscarFechaServidor());
            string mStError;
            if (mServidor.EjecutarSQL(new object[] { args[4] }, out mDataOut, out mStError) == 1)
            {
                Console.WriteLine("Error de SQL: " + mStError);
            }
            foreach (object mFila in (object[])mDataOut)
            {
                // Each row of a query arrives as an object[]. An item that isn't an array is
                // printed as the affected-row count of a non-query statement.
                Console.WriteLine(mFila is object[] ? String.Join(", ", (object[])mFila) : mFila + " filas afectadas");
            }
            mServidor.Dispose();
        }
    }
}
