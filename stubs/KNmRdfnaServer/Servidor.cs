// Stand-in for the Kactus application server, which can't be had here: serves IKNmRdfnaWCF
// over net.tcp (one instance per session), with its data in SQLite, one in-memory database per company.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KNmRdfnaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmRdfnaServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmRdfnaWCF
    {
        private static readonly Dictionary<string, SqliteConnection> bases = new Dictionary<string, SqliteConnection>();
        private string usuario;
        private string empresa = "";

        public static void Main(string[] args)
        {
            string direccion = "net.tcp://" + (args.Length > 0 ? args[0] : "localhost:8523") + "/KNmRdfnaWCF";
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmRdfnaWCF), new NetTcpBinding(SecurityMode.Transport), direccion);
            host.Open();
            Console.WriteLine("KNmRdfnaServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
        }

        // Corre el trabajo con la base de la empresa de la sesion; un error de SQL sale como FaultException
        private T ConBase<T>(Func<SqliteConnection, T> trabajo)
        {
            Sesion();
            SqliteConnection cn;
            lock (bases)
            {
                if (!bases.TryGetValue(empresa, out cn))
                {
                    cn = new SqliteConnection("Data Source=:memory:");
                    cn.Open();
                    bases[empresa] = cn;
                }
            }
            lock (cn)
            {
                try { return trabajo(cn); }
                catch (SqliteException ex) { throw new FaultException(ex.Message); }
            }
        }

        private static SqliteCommand Comando(SqliteConnection cn, string sql, params object[] parametros)
        {
            SqliteCommand cmd = new SqliteCommand(sql, cn);
            for (int i = 0; parametros != null && i < parametros.Length; i++)
                cmd.Parameters.AddWithValue("@p" + (i + 1), parametros[i]);
            return cmd;
        }

        // Un renglon por fila, sus campos unidos por |; a lo mas cuantos renglones (todos si cuantos < 0)
        private static List<object> Renglones(SqliteCommand cmd, int cuantos)
        {
            List<object> renglones = new List<object>();
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while ((cuantos < 0 || renglones.Count < cuantos) && r.Read())
                {
                    object[] campos = new object[r.FieldCount];
                    r.GetValues(campos);
                    renglones.Add(string.Join("|", campos));
                }
            }
            return renglones;
        }

        private static string Paquete(SqliteCommand cmd)
        {
            return string.Join("\n", Renglones(cmd, -1));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string u = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = new object[0];
            if (u == "")
            {
                pStError = "Usuario no valido: no se indico el usuario";
                return 1;
            }
            usuario = u;
            pDataOUT = new object[] { u };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string error = "";
            pDataOUT = ConBase(cn =>
            {
                try { return Renglones(Comando(cn, Convert.ToString(pDataIN[0])), -1).ToArray(); }
                catch (SqliteException ex) { error = ex.Message; return new object[0]; }
            });
            pStError = error;
            return error == "" ? 0 : 1;
        }

        public object AS_GetProviderNames()
        {
            return ConBase(cn => Paquete(Comando(cn, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name")));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return ConBase(cn => Paquete(Comando(cn, "SELECT name FROM pragma_table_info(@p1)", ProviderName)));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText;
            object[] parametros = Params;
            List<object> renglones = ConBase(cn => Renglones(Comando(cn, sql, parametros), Count));
            RecsOut = renglones.Count;
            return string.Join("\n", renglones);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errores = new List<string>();
            ConBase(cn =>
            {
                foreach (string renglon in Convert.ToString(Delta).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (MaxErrors >= 0 && errores.Count > MaxErrors)
                        break;
                    string[] campos = renglon.Split('|');
                    string[] nombres = new string[campos.Length];
                    for (int i = 0; i < campos.Length; i++)
                        nombres[i] = "@p" + (i + 1);
                    try { Comando(cn, "INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", nombres) + ")", campos).ExecuteNonQuery(); }
                    catch (SqliteException ex) { errores.Add(ex.Message); }
                }
                return 0;
            });
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return ConBase(cn => Paquete(Comando(cn, "SELECT * FROM " + ProviderName + " WHERE rowid = @p1", Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string condicion = Data != null && Data.Length > 0 ? Convert.ToString(Data[0]) : "";
            return ConBase(cn => Comando(cn, "SELECT COUNT(*) FROM " + ProviderName + (condicion == "" ? "" : " WHERE " + condicion)).ExecuteScalar());
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] parametros = Params == null || Convert.ToString(Params) == "" ? null : new object[] { Params };
            ConBase(cn => Comando(cn, CommandText, parametros).ExecuteNonQuery());
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ConBase(cn => Comando(cn, "CREATE TABLE IF NOT EXISTS salidas (usuario, programa, fecha); INSERT INTO salidas VALUES (@p1, @p2, @p3)", usuario, pStCodProg, DateTime.Now).ExecuteNonQuery());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            object[] rutas = new object[pArrPrograma.Length];
            ConBase(cn =>
            {
                bool hayTabla = Convert.ToInt64(Comando(cn, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'programas'").ExecuteScalar()) > 0;
                for (int i = 0; i < rutas.Length; i++)
                    rutas[i] = hayTabla ? Convert.ToString(Comando(cn, "SELECT ruta FROM programas WHERE codigo = @p1", pArrPrograma[i]).ExecuteScalar()) : "";
                return 0;
            });
            pDataOUT = rutas;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return ConBase(cn =>
            {
                Comando(cn, "CREATE TABLE IF NOT EXISTS rmt (usuario, elemento)").ExecuteNonQuery();
                foreach (object elemento in pDataIN)
                    Comando(cn, "INSERT INTO rmt VALUES (@p1, @p2)", usuario, elemento).ExecuteNonQuery();
                return pDataIN.Length;
            });
        }
    }
}
