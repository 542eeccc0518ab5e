/*
 * Tests KNmLdifa against the KNmLdifaWCF service running in this same process. xUnit builds a new
 * instance for each test, so each test gets its own free loopback port, its own host and a new
 * client, and Dispose disposes the client and aborts the host. The server refuses calls from a
 * session with no user, so most tests call Entrar first. Server faults must reach the caller as
 * COMException carrying the fault's text, and DBNull arguments must travel as empty values.
 * Reiniciar and Corte drop the server or one reply, to check that reads log in again while updates
 * are not sent twice.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmLdifaBD;
using Xunit;

namespace KNmLdifaBD.Tests
{
    /// <summary>
    /// Drives KNmLdifa as a COM client does, against the stand-in server hosted on a free port.
    /// </summary>
    public class KNmLdifaTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the port is chosen before Abrir
        /// binds to it.
        /// </summary>
        private readonly int puerto = PuertoLibre();
        private ServiceHost servidor;
        private readonly KNmLdifa cliente = new KNmLdifa();
        private object owner = "";
        private int errores, registros;

        public KNmLdifaTests()
        {
            servidor = KNmLdifaWCF.Program.Abrir(puerto);
        }

        public void Dispose()
        {
            cliente.Dispose();
            // Abort tears the host down at once, without waiting for client sessions to close.
            servidor.Abort();
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system pick a free port, and stopping the listener frees it again
            // for the host or, in SetAppserver_FailsWhenNothingListens, leaves it with nothing
            // listening.
            var oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        private int Entrar(string clave, out object datos, out string error)
        {
            // Set_Appserver is called on every login, so after an abort or a restart the client
            // gets a new channel before logging in.
            cliente.Set_Appserver("localhost:" + puerto, "KNmLdifaWCF");
            return cliente.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        private void Entrar()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("clave", out datos, out error));
        }

        private static byte[] Paquete(string registros)
        {
            return Encoding.UTF8.GetBytes(registros);
        }

        [Fact]
        public void ProgramLogin_ReturnsServerDataOrItsError()
        {
            object datos;
            string error;
            // An empty password gives code 1 and the server's message, and the same client can
            // still log in successfully afterwards.
            Assert.Equal(1, Entrar("", out datos, out error));
            Assert.Equal("Usuario o clave inválidos", error);
            Assert.Equal(0, Entrar("clave", out datos, out error));
            Assert.Equal("", error);
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.IsType<DateTime>(((object[])datos)[1]);
        }

        [Fact]
        public void SetAppserver_FailsWhenNothingListens()
        {
            // Set_Appserver connects at once, so a port with no listener fails here as a raw
            // SocketException rather than a COMException.
            Assert.Throws<SocketException>(() => cliente.Set_Appserver("localhost:" + PuertoLibre(), "KNmLdifaWCF"));
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            cliente.Set_Appserver("localhost:" + puerto, "KNmLdifaWCF");
            // Without ProgramLogin, the server's Registrar throws a FaultException, which the
            // client turns into a COMException with the same message.
            var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out owner));
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReadsThemBack()
        {
            Entrar();
            // The server returns null, which the client hands back as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Cargos", Paquete("a\nb\nc"), -1, out errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            object paquete = cliente.AS_GetRecords("Cargos", 2, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal("a\nb", Encoding.UTF8.GetString((byte[])paquete));
            Assert.Equal(2, registros);
            // Params go out as DBNull and come back as an empty string.
            Assert.Equal("", parametros);
            parametros = new object[] { "filtro" };
            // A Count of -1 asks for every record, so all three are returned. Array params come
            // back as "" too.
            cliente.AS_GetRecords("Cargos", -1, out registros, 0, "", ref parametros, ref owner);
            Assert.Equal(3, registros);
            Assert.Equal("", parametros);
            var ex = Assert.Throws<COMException>(() => cliente.AS_GetRecords("Nadie", -1, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal("Proveedor desconocido: Nadie", ex.Message);
        }

        [Fact]
        public void ProviderCalls_ReachTheProvider()
        {
            Entrar();
            cliente.AS_ApplyUpdates("Sedes", Paquete("x\ny"), -1, out errores, ref owner);
            // The provider dictionary is static and outlives each test's host, so other tests'
            // providers may be listed as well, hence Contains.
            Assert.Contains("Sedes", ((string)cliente.AS_GetProviderNames()).Split('\n'));
            // The server answers AS_GetParams with the provider's record count: two after "x\ny".
            Assert.Equal(2, cliente.AS_GetParams("Sedes", ref owner));
            Assert.Equal("fila", cliente.AS_RowRequest("Sedes", "fila", 1, ref owner));
            Assert.Equal("a,1", cliente.AS_DataRequest("Sedes", new object[] { "a", 1 }));
            // A DBNull Data reaches the server as an array holding one empty string, whose join is
            // "".
            Assert.Equal("", cliente.AS_DataRequest("Sedes", DBNull.Value));
            object parametros = "p";
            cliente.AS_Execute("Sedes", "UPDATE Sedes", ref parametros, ref owner);
            // The server writes CommandText into OwnerData, and the ref argument carries it back
            // to owner.
            Assert.Equal("UPDATE Sedes", owner);
        }

        [Fact]
        public void Generic_SendsArrayOrDBNull()
        {
            Entrar();
            object salida;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
            // DBNull is sent as the one-element array { "" }, so the server counts 1 and echoes
            // it.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            Entrar();
            // Server and test share one machine and clock, so a minute either way is ample.
            Assert.InRange((cliente.BuscarFechaServidor() - DateTime.Now).TotalSeconds, -60, 60);
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa_ReachServer()
        {
            Entrar();
            var salida = new StringWriter();
            // The host runs in this process, so redirecting Console captures the lines the
            // server's Registrar prints.
            Console.SetOut(salida);
            cliente.ActualizarSalidas("NM001");
            cliente.AsignaEmpresa(new object[] { "EMP1", 7 });
            Assert.Contains("ActualizarSalidas(NM001)", salida.ToString());
            Assert.Contains("AsignaEmpresa(EMP1, 7)", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPaths()
        {
            Entrar();
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "ana", out rutas);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "NM002.exe"), ((object[])rutas)[1]);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult()
        {
            Entrar();
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultOrError()
        {
            Entrar();
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1", "ana" }, (object[])salida);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void LostConnection_RetriedCallsLogInAgain()
        {
            Entrar();
            cliente.AS_ApplyUpdates("Turnos", Paquete("t"), -1, out errores, ref owner);
            // The records survive the restart because the provider dictionary is static. The new
            // server session has no user, so the read succeeds only if the client reconnects and
            // logs in again before retrying.
            Reiniciar();
            object parametros = DBNull.Value;
            Assert.Equal("t", Encoding.UTF8.GetString((byte[])cliente.AS_GetRecords("Turnos", -1, out registros, 0, "", ref parametros, ref owner)));
            Reiniciar();
            // After a second restart, the call fails, and the message must end with the inactivity
            // text.
            var ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void LostReply_UpdatesAreNotSentAgain()
        {
            object salida;
            string error;
            var consola = new Corte();
            Console.SetOut(consola);
            Entrar();
            consola.Llamada = "EjecutarSQL(";
            // Corte aborts the session once the server has printed the call, so the statement runs
            // but its reply is lost. The test expects a COMException and no second attempt.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "UPDATE Horarios" }, out salida, out error));
            // The abort left the channel unusable, so the test logs in again before the next
            // update.
            Entrar();
            consola.Llamada = "AS_ApplyUpdates(";
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Horarios", Paquete("h"), -1, out errores, ref owner));
            // Exactly one printed line per call shows that neither the statement nor the update
            // was sent again.
            Assert.Single(consola.ToString().Split('\n'), linea => linea.StartsWith("EjecutarSQL("));
            Assert.Single(consola.ToString().Split('\n'), linea => linea.StartsWith("AS_ApplyUpdates("));
        }

        /// <summary>
        /// The stand-in server's console: it aborts the session's channel once the call Llamada has
        /// reached the server, so that the call runs and its reply is lost.
        /// </summary>
        private class Corte : StringWriter
        {
            /// <summary>
            /// This is the prefix of the server's printed call to cut on. It is cleared after the
            /// first match, so only one channel is aborted.
            /// </summary>
            public string Llamada;

            public override void WriteLine(string valor)
            {
                base.WriteLine(valor);
                if (Llamada != null && valor.StartsWith(Llamada))
                {
                    Llamada = null;
                    // WriteLine runs on the server's thread inside Registrar, so
                    // OperationContext.Current is that call's context and aborting its channel
                    // drops the reply.
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        private void Reiniciar()
        {
            // Aborting drops every open session, and the host is reopened on the same port, so the
            // client's address still matches.
            servidor.Abort();
            servidor = KNmLdifaWCF.Program.Abrir(puerto);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Entrar();
            cliente.Dispose();
            // After Dispose, a call fails with a COMException instead of reconnecting.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
