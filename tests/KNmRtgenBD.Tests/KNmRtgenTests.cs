/*
 * Exercises the KNmRtgen client end to end against the WCF service that Servidor opens on loopback
 * port 8524, with user kactus and password clave. Servidor is an xUnit class fixture, so one temp
 * folder and one in-memory SQLite database are shared by every test here, while the test class
 * constructor reopens the host before each test. Iniciar keeps its static connection once opened,
 * so tables survive restarts and each test creates its own table name to avoid clashes. Most tests
 * log in through Conectar, then read and write through the Consultar and Ejecutar helpers.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmRtgenBD.Tests
{
    /// <summary>
    /// Stand-in del appserver en loopback, con su base de datos compartida por las pruebas
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Reiniciar opens the host at Base plus /KNmRtgenWCF, while Conectar passes Base and
        /// KNmRtgenWCF separately to Set_Appserver, so the two must stay in step.
        /// </summary>
        public const string Base = "net.tcp://127.0.0.1:8524";
        /// <summary>
        /// A GUID in the N format gives each fixture its own folder, where the service writes .rmt
        /// files and roots the .exe paths; Dispose deletes it with its contents.
        /// </summary>
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "knmrtgen-" + Guid.NewGuid().ToString("N"));
        ServiceHost g_host;

        public Servidor()
        {
            Directory.CreateDirectory(Carpeta);
        }

        public void Reiniciar()
        {
            // Closing the previous host first frees the port, since the new host listens on the
            // same address.
            if (g_host != null)
            {
                g_host.Close();
            }
            g_host = AppServer.KNmRtgenWCF.Iniciar(Base + "/KNmRtgenWCF", "kactus", "clave", Carpeta);
        }

        /// <summary>
        /// Assumes Reiniciar has run at least once, so that g_host is set.
        /// </summary>
        public void Dispose()
        {
            g_host.Close();
            Directory.Delete(Carpeta, true);
        }
    }

    public class KNmRtgenTests : IClassFixture<Servidor>
    {
        readonly Servidor g_servidor;

        /// <summary>
        /// Un host nuevo por prueba: bajo Mono el listener tcp pierde a veces la conexion que llega mientras cierra otra
        /// </summary>
        public KNmRtgenTests(Servidor pServidor)
        {
            g_servidor = pServidor;
            // Runs before every test, because xUnit builds a new KNmRtgenTests for each test while
            // sharing this one fixture.
            g_servidor.Reiniciar();
        }

        /// <summary>
        /// Se une como lo hace un cliente: Set_Appserver y ProgramLogin
        /// </summary>
        KNmRtgen Conectar()
        {
            KNmRtgen vKNmRtgen = new KNmRtgen();
            vKNmRtgen.Set_Appserver(Servidor.Base, "KNmRtgenWCF");
            object vDataOut;
            string vStError;
            // The service echoes the user name as the first output element, which the next
            // assertion checks.
            Assert.Equal(0, vKNmRtgen.ProgramLogin(new object[] { "kactus", "clave" }, out vDataOut, out vStError));
            Assert.Equal("kactus", ((object[])vDataOut)[0]);
            return vKNmRtgen;
        }

        /// <summary>
        /// Each element of the result is itself an object[] of column values, so callers index
        /// twice.
        /// </summary>
        static object[] Consultar(KNmRtgen pKNmRtgen, params object[] pDataIN)
        {
            object vDataOut;
            pKNmRtgen.Generic(pDataIN, out vDataOut);
            return (object[])vDataOut;
        }

        static void Ejecutar(KNmRtgen pKNmRtgen, string pStSql)
        {
            object vDataOut;
            string vStError;
            Assert.Equal(0, pKNmRtgen.EjecutarSQL(new object[] { pStSql }, out vDataOut, out vStError));
        }

        /// <summary>
        /// Bajo Mono el canal conecta al crearse: el puerto acepta y corta la conexion, sin appserver
        /// </summary>
        [Fact]
        public void ProgramLogin_SinAppserverDevuelveCeroYElErrorDeConexion()
        {
            // Port 8525 differs from Base, so this listener never clashes with the fixture's host.
            TcpListener vPuerto = new TcpListener(IPAddress.Loopback, 8525);
            vPuerto.Start();
            // Accepts one connection and shuts down its sending side at once, so the client's
            // handshake gets no reply.
            vPuerto.BeginAcceptSocket(v => vPuerto.EndAcceptSocket(v).Shutdown(SocketShutdown.Send), null);
            KNmRtgen vKNmRtgen = new KNmRtgen();
            vKNmRtgen.Set_Appserver("net.tcp://127.0.0.1:8525", "KNmRtgenWCF");
            object vDataOut;
            string vStError;
            // Even with no service, login is expected to return 0 and report the failure only in
            // the error text.
            Assert.Equal(0, vKNmRtgen.ProgramLogin(new object[] { "kactus", "clave" }, out vDataOut, out vStError));
            Assert.Contains("Preamble", vStError);
            vPuerto.Stop();
        }

        [Fact]
        public void ProgramLogin_AceptaLaClaveYRechazaOtra()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                object vDataOut;
                string vStError;
                // A wrong password returns 1 with the message "Usuario o clave no validos:
                // kactus".
                Assert.Equal(1, vKNmRtgen.ProgramLogin(new object[] { "kactus", "otra" }, out vDataOut, out vStError));
                Assert.Contains("kactus", vStError);
            }
        }

        [Fact]
        public void EjecutarSQL_CreaEInsertaYDevuelveElErrorDeSQLite()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                object vDataOut;
                string vStError;
                Ejecutar(vKNmRtgen, "CREATE TABLE ejecutar (id INTEGER)");
                // One multi-row INSERT reports 2 affected rows, boxed as an int in the first
                // output element.
                Assert.Equal(0, vKNmRtgen.EjecutarSQL(new object[] { "INSERT INTO ejecutar VALUES (1), (2)" }, out vDataOut, out vStError));
                Assert.Equal(2, ((object[])vDataOut)[0]);
                // The service catches SqliteException and returns 1 with SQLite's message instead
                // of throwing.
                Assert.Equal(1, vKNmRtgen.EjecutarSQL(new object[] { "INSERTAR ejecutar" }, out vDataOut, out vStError));
                Assert.Contains("syntax error", vStError);
            }
        }

        [Fact]
        public void Generic_FiltraConElValorYLlevaLosErroresDelServidor()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                Ejecutar(vKNmRtgen, "CREATE TABLE generica (id INTEGER, nombre TEXT)");
                Ejecutar(vKNmRtgen, "INSERT INTO generica VALUES (1, 'uno'), (2, 'dos')");
                object vDataOut;
                // Elements from index 1 on bind in order to the ? placeholders, so 2 selects only
                // the row 'dos', and the return value is the row count.
                Assert.Equal(1, vKNmRtgen.Generic(new object[] { "SELECT nombre FROM generica WHERE id = ?", 2 }, out vDataOut));
                Assert.Equal("dos", ((object[])((object[])vDataOut)[0])[0]);
                // Errors raised in Generic on the service are expected to reach the client as
                // COMException carrying the server's message.
                Assert.Contains("no such table", Assert.Throws<COMException>(() => Consultar(vKNmRtgen, "SELECT * FROM ninguna")).Message);
                Assert.Contains("Empty SQL", Assert.Throws<COMException>(() => vKNmRtgen.Generic(DBNull.Value, out vDataOut)).Message);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                // A one-minute window on either side tolerates call latency; client and service
                // share the same clock.
                Assert.InRange(vKNmRtgen.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_QuedanEnLaBaseDeDatos()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                vKNmRtgen.ActualizarSalidas("NMRTGEN");
                vKNmRtgen.AsignaEmpresa(new object[] { "420" });
                // cod_prog is the primary key and the service uses INSERT OR REPLACE, so a code
                // keeps exactly one row.
                Assert.Single(Consultar(vKNmRtgen, "SELECT * FROM salidas WHERE cod_prog = 'NMRTGEN'"));
                // AsignaEmpresa deletes every row before inserting, so only 420 remains.
                Assert.Equal("420", ((object[])Consultar(vKNmRtgen, "SELECT cod_empr FROM empresa")[0])[0]);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                object vDataOut;
                vKNmRtgen.BuscarPathProgramaArreglo(new object[] { "NMRTGEN", "NMLIQUI" }, "", "U", "kactus", out vDataOut);
                object[] vPaths = (object[])vDataOut;
                Assert.Equal(2, vPaths.Length);
                Assert.EndsWith("NMRTGEN.exe", (string)vPaths[0]);
                Assert.EndsWith("NMLIQUI.exe", (string)vPaths[1]);
            }
        }

        [Fact]
        public void GenerarRMT_EscribeElArchivo()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                // The first element names modulo.rmt in the fixture folder, and the remaining two
                // become its lines.
                Assert.Equal(0, vKNmRtgen.GenerarRMT(new object[] { "modulo", "linea 1", "linea 2" }));
                Assert.Equal(new[] { "linea 1", "linea 2" }, File.ReadAllLines(Path.Combine(g_servidor.Carpeta, "modulo.rmt")));
            }
        }

        /// <summary>
        /// Packets carry their schema (XmlWriteMode.WriteSchema), so ReadXml rebuilds column names
        /// and types on its own.
        /// </summary>
        static DataTable Paquete(object pPaquete)
        {
            DataTable vTabla = new DataTable();
            vTabla.ReadXml(new StringReader((string)pPaquete));
            return vTabla;
        }

        [Fact]
        public void Midas_LeeLosProveedores()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                Ejecutar(vKNmRtgen, "CREATE TABLE leer (id INTEGER PRIMARY KEY, nombre TEXT)");
                Ejecutar(vKNmRtgen, "INSERT INTO leer VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
                object vOwner = "", vParams = DBNull.Value;
                int vInRecs;
                Assert.Contains("leer", ((string)vKNmRtgen.AS_GetProviderNames()).Split(','));
                // Count 2 keeps the first two of three rows, so RecsOut is 2 and row 1 is 'dos'.
                DataTable vTabla = Paquete(vKNmRtgen.AS_GetRecords("leer", 2, out vInRecs, 0, null, ref vParams, ref vOwner));
                Assert.Equal(2, vInRecs);
                Assert.Equal("dos", vTabla.Rows[1]["nombre"]);
                Assert.Equal("id,nombre", vKNmRtgen.AS_GetParams("leer", ref vOwner));
                // The row value 3 is matched against the first column, id, giving 'tres'.
                Assert.Equal("tres", Paquete(vKNmRtgen.AS_RowRequest("leer", 3, 0, ref vOwner)).Rows[0]["nombre"]);
                // The sum of ids 1, 2 and 3 is 6, which SQLite returns as a 64-bit integer, hence
                // 6L.
                Assert.Equal(6L, vKNmRtgen.AS_DataRequest("leer", new object[] { "SELECT SUM(id) FROM leer" }));
            }
        }

        [Fact]
        public void Midas_EscribeLosProveedores()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                Ejecutar(vKNmRtgen, "CREATE TABLE escribir (id INTEGER PRIMARY KEY, nombre TEXT)");
                // The single value in vParams fills the one ? placeholder, so the inserted row is
                // (1, 'uno').
                object vOwner = "", vParams = "uno";
                vKNmRtgen.AS_Execute("escribir", "INSERT INTO escribir VALUES (1, ?)", ref vParams, ref vOwner);
                int vInRecs, vInErrores;
                // A Count of -1 fetches every row.
                DataTable vTabla = Paquete(vKNmRtgen.AS_GetRecords("escribir", -1, out vInRecs, 0, "", ref vParams, ref vOwner));
                vTabla.Rows[0]["nombre"] = "cambiado";
                StringWriter vEscritor = new StringWriter();
                vTabla.WriteXml(vEscritor, XmlWriteMode.WriteSchema);
                // Each row is applied with INSERT OR REPLACE, so id 1 is overwritten rather than
                // duplicated; the service's null result is expected back as DBNull.Value.
                Assert.Equal(DBNull.Value, vKNmRtgen.AS_ApplyUpdates("escribir", vEscritor.ToString(), -1, out vInErrores, ref vOwner));
                Assert.Equal(0, vInErrores);
                Assert.Equal("cambiado", ((object[])Consultar(vKNmRtgen, "SELECT nombre FROM escribir")[0])[0]);
            }
        }

        [Fact]
        public void Reconexion_RepiteElLoginYLaLlamada()
        {
            using (KNmRtgen vKNmRtgen = Conectar())
            {
                Ejecutar(vKNmRtgen, "CREATE TABLE reconectar (id INTEGER)");
                // The restart keeps the static database, so reconectar still exists and reading it
                // gives 0 rows.
                g_servidor.Reiniciar();
                object vOwner = "", vParams = DBNull.Value, vDataOut;
                int vInRecs;
                vKNmRtgen.AS_GetRecords("reconectar", -1, out vInRecs, 0, "", ref vParams, ref vOwner);
                Assert.Equal(0, vInRecs);
                string vStError;
                Assert.Equal(1, vKNmRtgen.ProgramLogin(new object[] { "kactus", "otra" }, out vDataOut, out vStError));
                g_servidor.Reiniciar();
                // After this restart the call is expected to fail with exactly the message of the
                // failed login just above, so the assertion holds only if reconnecting repeats the
                // most recent login.
                Assert.Equal(vStError, Assert.Throws<COMException>(() => vKNmRtgen.EjecutarSQL(new object[] { "SELECT 1" }, out vDataOut, out vStError)).Message);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmRtgen vKNmRtgen = Conectar();
            vKNmRtgen.Dispose();
            // Once disposed, any call on the same object is expected to fail with COMException.
            Assert.Throws<COMException>(() => vKNmRtgen.BuscarFechaServidor());
        }
    }
}
