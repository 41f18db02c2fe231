/*
 * Runs KNmPauvr end to end against ServidorKactus, hosted in this process on a free loopback port.
 * Most tests log in through Conectar, prepare rows with plain SQL through Sql, then call one
 * client method. Each checks both the result and how the client reshapes it: database faults
 * arrive as COMException, ref Params comes back as "" and SQLite integers come back as long. One
 * test starts a private host to check recovery after a restart.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusAppServer;
using KNmPauvrBD;
using Xunit;

namespace KNmPauvrBD.Tests
{
    // Cada prueba llama a KNmPauvr como un cliente Delphi, contra el servidor sustituto
    // alojado en este proceso. La base es una sola: cada prueba usa sus propias tablas.
    public class KNmPauvrTests
    {
        /// <summary>
        /// Static initializers run in textual order, so mPuerto is picked before mHost starts on
        /// it. The host then serves every test that connects on the default port.
        /// </summary>
        private static readonly int mPuerto = PuertoLibre();
        private static readonly ServiceHost mHost = ServidorKactus.Iniciar(mPuerto);

        /// <summary>
        /// Binding port 0 lets the OS choose a free port, which is read and released at once.
        /// Nothing holds it afterwards, so it must still be free when Iniciar binds it.
        /// </summary>
        private static int PuertoLibre()
        {
            var mEscucha = new TcpListener(IPAddress.Loopback, 0);
            mEscucha.Start();
            int mLibre = ((IPEndPoint)mEscucha.LocalEndpoint).Port;
            mEscucha.Stop();
            return mLibre;
        }

        /// <summary>
        /// A pPuerto of 0 means the shared host. The login assert makes a failed login fail the
        /// test here, before the call under test.
        /// </summary>
        private static KNmPauvr Conectar(int pPuerto = 0)
        {
            var mCliente = new KNmPauvr();
            mCliente.Set_Appserver("localhost", (pPuerto == 0 ? mPuerto : pPuerto).ToString());
            object mDataOut;
            string mTxtError;
            Assert.Equal(0, mCliente.ProgramLogin(new object[] { "ana", "clave" }, out mDataOut, out mTxtError));
            return mCliente;
        }

        /// <summary>
        /// The SQL text goes first and its '?' arguments follow in the same array. The test fails
        /// unless EjecutarSQL returns 0.
        /// </summary>
        private static object[] Sql(KNmPauvr pCliente, params object[] pDataIN)
        {
            object mDataOut;
            string mStError;
            Assert.Equal(0, pCliente.EjecutarSQL(pDataIN, out mDataOut, out mStError));
            return (object[])mDataOut;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            var mCliente = new KNmPauvr();
            mCliente.Set_Appserver("localhost", mPuerto.ToString());
            object mDataOut;
            string mTxtError;
            Assert.Equal(0, mCliente.ProgramLogin(new object[] { "ana", "clave" }, out mDataOut, out mTxtError));
            Assert.Equal("ana", ((object[])mDataOut)[0]);
            Assert.Equal(1, mCliente.ProgramLogin(new object[] { "ana", "" }, out mDataOut, out mTxtError));
            Assert.Contains("clave", mTxtError);
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaYLeeFilas_OFallaConElError()
        {
            KNmPauvr mCliente = Conectar();
            Sql(mCliente, "CREATE TABLE E2 (ID, NOMBRE)");
            // A non-query comes back as a one-item array holding the affected-row count: one
            // inserted row gives { 1 }.
            Assert.Equal(new object[] { 1 }, Sql(mCliente, "INSERT INTO E2 VALUES (?, ?)", 1, "uno"));
            Sql(mCliente, "INSERT INTO E2 VALUES (?, ?)", 2, "dos");
            // SQLite hands integer columns back as 64-bit values, so IDs inserted as int 1 and 2
            // are expected as 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, Sql(mCliente, "SELECT * FROM E2 ORDER BY ID"));
            object mDataOut;
            string mStError;
            Assert.Equal(1, mCliente.EjecutarSQL(new object[] { "SELEC 1" }, out mDataOut, out mStError));
            Assert.Contains("syntax error", mStError);
        }

        [Fact]
        public void AS_GetRecords_LeeFiltraLimitaYFallaConElMensajeDeLaBase()
        {
            KNmPauvr mCliente = Conectar();
            Sql(mCliente, "CREATE TABLE E3 (ID, NOMBRE)");
            Sql(mCliente, "INSERT INTO E3 VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            // DBNull.Value stands for no parameters. The asserts below expect ref Params to come
            // back as "" whether it went in as DBNull or as an array.
            object mParams = DBNull.Value, mOwnerData = null;
            int mRecsOut;
            Assert.Equal(3, ((object[])mCliente.AS_GetRecords("E3", -1, out mRecsOut, 0, null, ref mParams, ref mOwnerData)).Length);
            Assert.Equal(3, mRecsOut);
            Assert.Equal("", mParams);
            mParams = new object[] { 2 };
            object[] mFilas = (object[])mCliente.AS_GetRecords("E3", -1, out mRecsOut, 0, "SELECT NOMBRE FROM E3 WHERE ID = ?", ref mParams, ref mOwnerData);
            Assert.Equal(new object[] { new object[] { "b" } }, mFilas);
            Assert.Equal("", mParams);
            // Count 2 caps the result at two rows, with an empty CommandText reading the whole
            // table. mParams still holds "" from the previous call, which must also count as no
            // parameters.
            mCliente.AS_GetRecords("E3", 2, out mRecsOut, 0, "", ref mParams, ref mOwnerData);
            Assert.Equal(2, mRecsOut);
            // A missing table is a database error, and the client must raise it as COMException
            // carrying the database's message.
            var mError = Assert.Throws<COMException>(() => mCliente.AS_GetRecords("NOEXISTE", -1, out mRecsOut, 0, null, ref mParams, ref mOwnerData));
            Assert.Contains("no such table", mError.Message);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaElDeltaYCuentaLosErrores()
        {
            KNmPauvr mCliente = Conectar();
            // The PRIMARY KEY makes the later delta, which reuses ID 1, fail, so one error can be
            // counted.
            Sql(mCliente, "CREATE TABLE E4 (ID PRIMARY KEY, NOMBRE)");
            object mOwnerData = null;
            int mErrorCount;
            object mDelta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            Assert.Equal(DBNull.Value, mCliente.AS_ApplyUpdates("E4", mDelta, 0, out mErrorCount, ref mOwnerData));
            Assert.Equal(0, mErrorCount);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, Sql(mCliente, "SELECT * FROM E4 ORDER BY ID"));
            Assert.IsType<object[]>(mCliente.AS_ApplyUpdates("E4", new object[] { new object[] { 1, "c" } }, 0, out mErrorCount, ref mOwnerData));
            Assert.Equal(1, mErrorCount);
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_ListanTablasYColumnas()
        {
            KNmPauvr mCliente = Conectar();
            object mOwnerData = null;
            // The test uses Superset rather than equality because the shared database also holds
            // tables made by tests that have already run.
            Assert.Superset(new[] { "SALIDAS", "RMT", "PROGRAMAS" }.ToHashSet<object>(), ((object[])mCliente.AS_GetProviderNames()).ToHashSet());
            Assert.Equal(new object[] { "CODPROG", "PATH" }, mCliente.AS_GetParams("PROGRAMAS", ref mOwnerData));
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest_LeenLaFilaYElConteo()
        {
            KNmPauvr mCliente = Conectar();
            Sql(mCliente, "CREATE TABLE E6 (ID, NOMBRE)");
            Sql(mCliente, "INSERT INTO E6 VALUES (1, 'a'), (2, 'b')");
            object mOwnerData = null;
            // The key 2 is matched against the table's first column, ID, so the second row comes
            // back as one flat array.
            Assert.Equal(new object[] { 2L, "b" }, mCliente.AS_RowRequest("E6", 2, 0, ref mOwnerData));
            // The first item is the table's row count, 2. The DBNull data passed in follows it as
            // "".
            Assert.Equal(new object[] { 2L, "" }, mCliente.AS_DataRequest("E6", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_CambiaLasFilas()
        {
            KNmPauvr mCliente = Conectar();
            Sql(mCliente, "CREATE TABLE E7 (ID, NOMBRE)");
            Sql(mCliente, "INSERT INTO E7 VALUES (1, 'a')");
            object mParams = new object[] { "z", 1 }, mOwnerData = null;
            mCliente.AS_Execute("E7", "UPDATE E7 SET NOMBRE = ? WHERE ID = ?", ref mParams, ref mOwnerData);
            Assert.Equal(new object[] { new object[] { "z" } }, Sql(mCliente, "SELECT NOMBRE FROM E7"));
        }

        [Fact]
        public void AsignaEmpresaYGeneric_DevuelvenUsuarioEmpresaYDatos()
        {
            KNmPauvr mCliente = Conectar();
            mCliente.AsignaEmpresa(new object[] { "EMP01" });
            object mDataOut;
            Assert.Equal(2, mCliente.Generic(new object[] { "x", "y" }, out mDataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "x", "y" }, mDataOut);
            // A DBNull input must count as one item, the same as a one-element array.
            Assert.Equal(1, mCliente.Generic(DBNull.Value, out mDataOut));
        }

        [Fact]
        public void BuscarFechaServidor_EsAhora()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasGenerarRMTYBuscarPath_DejanSuEfecto()
        {
            KNmPauvr mCliente = Conectar();
            mCliente.ActualizarSalidas("P10");
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql(mCliente, "SELECT USUARIO FROM SALIDAS WHERE CODPROG = 'P10'"));
            int mCuenta = mCliente.GenerarRMT(new object[] { "a", 1 });
            // The two counts are compared with each other because RMT keeps its rows for the life
            // of the host. Each call must add exactly one row.
            Assert.Equal(mCuenta + 1, mCliente.GenerarRMT(new object[] { "b" }));
            Sql(mCliente, "INSERT INTO PROGRAMAS VALUES ('P10', '/opt/p10')");
            object mDataOut;
            mCliente.BuscarPathProgramaArreglo(new object[] { "P10", "P99" }, "", "", "", out mDataOut);
            Assert.Equal(new object[] { "/opt/p10", "" }, mDataOut);
        }

        [Fact]
        public void EjecutarSQL_SeReconectaTrasReiniciarElServidor()
        {
            int mPuertoPropio = PuertoLibre();
            ServiceHost mPropio = ServidorKactus.Iniciar(mPuertoPropio);
            KNmPauvr mCliente = Conectar(mPuertoPropio);
            Assert.Single(Sql(mCliente, "SELECT 11"));
            // Closing the host breaks the client's open channel. The next call succeeds against
            // the new host only if the client reconnects by itself.
            mPropio.Close();
            mPropio = ServidorKactus.Iniciar(mPuertoPropio);
            try
            {
                Assert.Equal(new object[] { new object[] { 11L } }, Sql(mCliente, "SELECT 11"));
            }
            finally
            {
                mPropio.Close();
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmPauvr mCliente = Conectar();
            mCliente.Dispose();
            // After Dispose any call must fail as COMException rather than reopen the channel.
            Assert.Throws<COMException>(() => mCliente.BuscarFechaServidor());
        }
    }
}
