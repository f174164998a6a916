// Stand-in for the Kactus application server, which cannot be had: it serves the contract
// IKNmRtgenWCF on this machine over net.tcp, with its data in one SQLite database in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmRtgenBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Servicio del appserver, una instancia por sesion
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRtgenWCF : IKNmRtgenWCF
    {

        #region "Variables"

        static SqliteConnection g_conexion;
        static string g_usuario, g_clave, g_carpeta;
        #endregion

        #region "Arranque"

        /// <summary>
        /// Argumentos: direccion, usuario, clave y carpeta
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost vHost = Iniciar(args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8523/KNmRtgenWCF",
                args.Length > 1 ? args[1] : "kactus", args.Length > 2 ? args[2] : "kactus", args.Length > 3 ? args[3] : ".");
            Console.WriteLine("Appserver en " + vHost.Description.Endpoints[0].Address + ", Ctrl+C para detenerlo");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Abre el host del servicio; la base de datos dura lo que el proceso
        /// </summary>
        public static ServiceHost Iniciar(string pStDireccion, string pStUsuario, string pStClave, string pStCarpeta)
        {
            g_usuario = pStUsuario;
            g_clave = pStClave;
            g_carpeta = Path.GetFullPath(pStCarpeta);
            if (g_conexion == null)
            {
                g_conexion = new SqliteConnection("Data Source=:memory:");
                g_conexion.Open();
                Ejecutar("CREATE TABLE salidas (cod_prog TEXT PRIMARY KEY, fecha DATETIME)");
                Ejecutar("CREATE TABLE empresa (cod_empr TEXT)");
            }
            ServiceHost vHost = new ServiceHost(typeof(KNmRtgenWCF));
            vHost.AddServiceEndpoint(typeof(IKNmRtgenWCF), new NetTcpBinding(SecurityMode.Transport), pStDireccion);
            vHost.Open();
            return vHost;
        }

        #endregion

        #region "Base de datos"

        /// <summary>
        /// Comando con los valores como parametros, en orden
        /// </summary>
        static SqliteCommand Comando(string pStSql, IList<object> pArrValores, int pInDesde)
        {
            SqliteCommand vComando = new SqliteCommand(pStSql, g_conexion);
            for (int i = pInDesde; pArrValores != null && i < pArrValores.Count; i++)
            {
                vComando.Parameters.Add(new SqliteParameter { Value = pArrValores[i] });
            }
            return vComando;
        }

        static int Ejecutar(string pStSql, params object[] pArrValores)
        {
            lock (g_conexion)
            {
                return Comando(pStSql, pArrValores, 0).ExecuteNonQuery();
            }
        }

        static DataTable Consultar(string pStSql, IList<object> pArrValores, int pInDesde)
        {
            DataTable vTabla = new DataTable("datos");
            lock (g_conexion)
            {
                using (IDataReader vLector = Comando(pStSql, pArrValores, pInDesde).ExecuteReader())
                {
                    vTabla.Load(vLector);
                }
            }
            return vTabla;
        }

        /// <summary>
        /// Paquete de datos: el XML de la tabla con su esquema
        /// </summary>
        static string Paquete(DataTable pTabla)
        {
            StringWriter vEscritor = new StringWriter();
            pTabla.WriteXml(vEscritor, XmlWriteMode.WriteSchema);
            return vEscritor.ToString();
        }

        static List<string> Columnas(DataTable pTabla)
        {
            List<string> vColumnas = new List<string>();
            foreach (DataColumn vColumna in pTabla.Columns)
            {
                vColumnas.Add(vColumna.ColumnName);
            }
            return vColumnas;
        }

        static List<string> Columnas(string pStTabla)
        {
            return Columnas(Consultar("SELECT * FROM [" + pStTabla + "] LIMIT 0", null, 0));
        }

        #endregion

        #region "Metodos de la aplicacion"

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            if (g_usuario.Equals(pDataIN[0]) && g_clave.Equals(pDataIN[1]))
            {
                return 0;
            }
            pStError = "Usuario o clave no validos: " + pDataIN[0];
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            DataTable vTabla = Consultar((string)pDataIN[0], pDataIN, 1);
            pDataOUT = new object[vTabla.Rows.Count];
            for (int i = 0; i < pDataOUT.Length; i++)
            {
                object[] vFila = vTabla.Rows[i].ItemArray;
                pDataOUT[i] = Array.ConvertAll(vFila, v => v is DBNull ? null : v);
            }
            return pDataOUT.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                lock (g_conexion)
                {
                    pDataOUT = new object[] { Comando((string)pDataIN[0], pDataIN, 1).ExecuteNonQuery() };
                }
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT OR REPLACE INTO salidas VALUES (?, ?)", pStCodProg, DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Ejecutar("DELETE FROM empresa");
            Ejecutar("INSERT INTO empresa VALUES (?)", pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, v => (object)Path.Combine(g_carpeta, v + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            try
            {
                string[] vLineas = Array.ConvertAll(pDataIN, v => Convert.ToString(v));
                File.WriteAllLines(Path.Combine(g_carpeta, vLineas[0] + ".rmt"), new ArraySegment<string>(vLineas, 1, vLineas.Length - 1));
                return 0;
            }
            catch (IOException)
            {
                return 1;
            }
        }

        #endregion

        #region "Proveedores MIDAS"

        public object AS_GetProviderNames()
        {
            List<string> vNombres = new List<string>();
            foreach (DataRow vFila in Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, 0).Rows)
            {
                vNombres.Add((string)vFila[0]);
            }
            return string.Join(",", vNombres);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable vTabla = Consultar(CommandText == "" ? "SELECT * FROM [" + ProviderName + "]" : CommandText, Params, 0);
            while (Count >= 0 && vTabla.Rows.Count > Count)
            {
                vTabla.Rows.RemoveAt(Count);
            }
            vTabla.TableName = ProviderName;
            RecsOut = vTabla.Rows.Count;
            return Paquete(vTabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable vTabla = new DataTable();
            vTabla.ReadXml(new StringReader((string)Delta));
            List<string> vColumnas = Columnas(vTabla).ConvertAll(v => "[" + v + "]");
            string vStSql = "INSERT OR REPLACE INTO [" + ProviderName + "] (" + string.Join(",", vColumnas) + ") VALUES ("
                + string.Join(",", vColumnas.ConvertAll(v => "?")) + ")";
            ErrorCount = 0;
            foreach (DataRow vFila in vTabla.Rows)
            {
                try
                {
                    Ejecutar(vStSql, vFila.ItemArray);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params == null ? new object[0] : new object[] { Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (g_conexion)
            {
                object vValor = Comando((string)Data[0], Data, 1).ExecuteScalar();
                return vValor is DBNull ? null : vValor;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string vStPrimera = Columnas(ProviderName)[0];
            DataTable vTabla = Consultar("SELECT * FROM [" + ProviderName + "] WHERE [" + vStPrimera + "] = ?", new object[] { Row }, 0);
            vTabla.TableName = ProviderName;
            return Paquete(vTabla);
        }

        #endregion
    }
}
