using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmRdfnaBD;
using Xunit;

namespace KNmRdfnaBD.Tests
{
    // Arranca el servidor sustituto (stubs/KNmRdfnaServer) como proceso propio en un puerto libre
    public class Servidor : IDisposable
    {
        public readonly string Direccion;
        private Process proceso;

        public Servidor()
        {
            // Listening on port 0 makes the OS pick a free loopback port; the listener is stopped
            // so the server process can bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Direccion = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmRdfnaServer.exe");
            // Needs mono on the PATH and KNmRdfnaServer.exe in the test output folder; the address
            // is passed as the server's only argument.
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Direccion) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its listening line, which it does only after
            // host.Open, so no test connects before the endpoint is up.
            proceso.StandardOutput.ReadLine();
        }

        public void Terminar()
        {
            proceso.Kill();
            // Waits for the killed process to exit, so a following Iniciar starts a new process
            // only once the old one is gone.
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Terminar();
        }
    }

    public class KNmRdfnaTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;
        /// <summary>
        /// These are targets for the out and ref arguments; xUnit makes a new instance for each
        /// test, so they never carry values between tests.
        /// </summary>
        private object datos;
        private string error;
        private object owner = "";
        private int n;

        public KNmRdfnaTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        private KNmRdfna Conectar(string usuario = "ana")
        {
            KNmRdfna k = new KNmRdfna();
            k.Set_Appserver(servidor.Direccion, "KNmRdfnaWCF");
            // The login result is not checked, so Conectar("") gives a client whose login failed,
            // with the reason left in error.
            k.ProgramLogin(new object[] { usuario }, out datos, out error);
            return k;
        }

        private object[] Sql(KNmRdfna k, string sql)
        {
            // Asserting 0 here makes a failing statement stop the test at that statement.
            Assert.Equal(0, k.EjecutarSQL(new object[] { sql }, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            KNmRdfna k = new KNmRdfna();
            k.Set_Appserver(servidor.Direccion, "KNmRdfnaWCF");
            Assert.Equal(1, k.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Contains("usuario", error);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void LlamadaSinIngreso_EsCOMExceptionConElMensajeDelServidor()
        {
            KNmRdfna k = new KNmRdfna();
            k.Set_Appserver(servidor.Direccion, "KNmRdfnaWCF");
            // Without ProgramLogin, the server's fault text, which names ProgramLogin, becomes the
            // COMException message.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => k.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void EjecutarSQL_CreaLlenaYLeeOInformaElError()
        {
            KNmRdfna k = Conectar();
            Sql(k, "CREATE TABLE t3 (id, nombre)");
            Sql(k, "INSERT INTO t3 VALUES (1, 'Luis'), (2, 'Marta')");
            Assert.Equal(new object[] { "1|Luis", "2|Marta" }, Sql(k, "SELECT * FROM t3"));
            Assert.Equal(1, k.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            // On a SQL error, datos is an empty array, not null.
            Assert.Empty((object[])datos);
        }

        [Fact]
        public void ApplyUpdatesYGetRecords()
        {
            KNmRdfna k = Conectar();
            Sql(k, "CREATE TABLE t4 (id, nombre)");
            // Rows are newline-separated, with fields joined by |. When every row applies, the
            // server returns null and the client gives DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("t4", "1|Luis\n2|Marta", -1, out n, ref owner));
            Assert.Equal(0, n);
            // A three-field row sent to a two-column table fails in SQLite; its message is
            // returned and ErrorCount is 1.
            Assert.Contains("3 values", (string)k.AS_ApplyUpdates("t4", "3|x|y", -1, out n, ref owner));
            Assert.Equal(1, n);
            object parametros = DBNull.Value;
            Assert.Equal("1|Luis\n2|Marta", k.AS_GetRecords("t4", -1, out n, 0, null, ref parametros, ref owner));
            Assert.Equal(2, n);
            // Params sent as DBNull.Value comes back as an empty string.
            Assert.Equal("", parametros);
            // Count 1 stops after the first row, and an empty CommandText still reads the whole
            // table.
            Assert.Equal("1|Luis", k.AS_GetRecords("t4", 1, out n, 0, "", ref parametros, ref owner));
            Assert.Equal(1, n);
        }

        [Fact]
        public void OtrasLlamadasDelProveedor()
        {
            KNmRdfna k = Conectar();
            Sql(k, "CREATE TABLE t5 (id, nombre); INSERT INTO t5 VALUES (1, 'Luis'), (2, 'Marta')");
            Assert.Contains("t5", ((string)k.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("id\nnombre", k.AS_GetParams("t5", ref owner));
            // Row 2 is matched against SQLite's rowid, which for these inserts is the second row.
            Assert.Equal("2|Marta", k.AS_RowRequest("t5", 2, 0, ref owner));
            // Only id 2 meets the condition; SQLite's COUNT(*) arrives as a long, hence 1L.
            Assert.Equal(1L, k.AS_DataRequest("t5", new object[] { "id > 1" }));
            object parametros = 1;
            // The single value 1 is bound to @p1, so only the row with id 1 is deleted.
            k.AS_Execute("t5", "DELETE FROM t5 WHERE id = @p1", ref parametros, ref owner);
            Assert.Equal(1L, k.AS_DataRequest("t5", DBNull.Value));
        }

        [Fact]
        public void AsignaEmpresa_CambiaLaBase()
        {
            KNmRdfna k = Conectar();
            k.AsignaEmpresa(new object[] { "empresa6" });
            Sql(k, "CREATE TABLE t6 (id)");
            // A new company name gets a new empty database, so t6 is its only table.
            Assert.Equal("t6", k.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_DevuelveLoEnviado()
        {
            KNmRdfna k = Conectar();
            Assert.Equal(2, k.Generic(new object[] { "a", "b" }, out datos));
            Assert.Equal(new object[] { "a", "b" }, datos);
            // A bare DBNull.Value comes back as a one-element array holding an empty string.
            Assert.Equal(1, k.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SalidasRmtYRutasDeProgramas()
        {
            KNmRdfna k = Conectar();
            k.AsignaEmpresa(new object[] { "empresa9" });
            k.ActualizarSalidas("NM001");
            // The salidas table is created on first use, and each row records the logged-in user.
            Assert.Equal(new object[] { "ana|NM001" }, Sql(k, "SELECT usuario, programa FROM salidas"));
            Assert.Equal(2, k.GenerarRMT(new object[] { "x", "y" }));
            Assert.Equal(new object[] { "ana|x", "ana|y" }, Sql(k, "SELECT * FROM rmt"));
            k.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "", "", out datos);
            // Until a programas table exists, every code gets an empty path.
            Assert.Equal(new object[] { "" }, datos);
            Sql(k, "CREATE TABLE programas (codigo, ruta); INSERT INTO programas VALUES ('NM001', '/kactus/nm001')");
            k.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "", "", out datos);
            // An unknown code gives an empty string, because a null scalar converts to "".
            Assert.Equal(new object[] { "/kactus/nm001", "" }, datos);
        }

        [Fact]
        public void ConexionPerdida_ReconectaEIngresaDeNuevo()
        {
            KNmRdfna k = Conectar();
            KNmRdfna sinIngreso = Conectar("");
            string errorIngreso = error;
            servidor.Terminar();
            servidor.Iniciar();
            object parametros = "";
            // The restarted server has no sessions, so this succeeds only if the client reconnects
            // and logs in again as its saved user.
            Assert.Equal("hola", k.AS_GetRecords("", -1, out n, 0, "SELECT 'hola'", ref parametros, ref owner));
            Assert.Equal("ana|x", Assert.Single(Sql(k, "SELECT 'ana', 'x'")));
            // The client that never logged in repeats its failed login, and the COMException
            // carries the same error text as that first attempt.
            Assert.Equal(errorIngreso, Assert.Throws<COMException>(() => sinIngreso.AS_GetRecords("", -1, out n, 0, "SELECT 1", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanalAunCaidoElServidor()
        {
            KNmRdfna k = Conectar();
            k.Dispose();
            Assert.Throws<COMException>(() => k.BuscarFechaServidor());
            KNmRdfna caido = Conectar();
            servidor.Terminar();
            try
            {
                Assert.Throws<COMException>(() => caido.BuscarFechaServidor());
                // Dispose must not throw even when the server is down; the finally block restarts
                // the server for the tests that follow.
                caido.Dispose();
            }
            finally
            {
                servidor.Iniciar();
            }
        }
    }
}
