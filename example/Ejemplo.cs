// Ejemplo de un llamador de KNmRdfna: Ejemplo.exe <host:puerto> <servicio> <usuario> [sql ...]
using System;
using KNmRdfnaBD;

namespace Ejemplo
{
    public static class Ejemplo
    {
        public static int Main(string[] args)
        {
            // Set_Appserver takes host:puerto and the service name before any call; with fewer
            // than three arguments, reading args throws IndexOutOfRangeException.
            KNmRdfna k = new KNmRdfna();
            k.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A result of 1 means the login failed, with the reason in error, and the program
            // exits with code 1.
            if (k.ProgramLogin(new object[] { args[2] }, out datos, out error) == 1)
            {
                Console.WriteLine("Error de ingreso: " + error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + k.BuscarFechaServidor());
            for (int i = 3; i < args.Length; i++)
            {
                Console.WriteLine("> " + args[i]);
                // Each argument from the fourth on runs separately; a failure is printed and the
                // loop goes on, and otherwise each row is printed.
                if (k.EjecutarSQL(new object[] { args[i] }, out datos, out error) == 1)
                    Console.WriteLine("Error: " + error);
                else
                    foreach (object fila in (object[])datos)
                        Console.WriteLine(fila);
            }
            Console.WriteLine("Tablas: " + k.AS_GetProviderNames());
            k.Dispose();
            return 0;
        }
    }
}
