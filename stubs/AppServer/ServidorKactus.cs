// Stand-in for the Kactus application server, which can't be had here. It hosts the
// contract IKNmPauvrWCF over net.tcp and computes each answer from its input and one
// in-memory SQLite database (tables SALIDAS, RMT and PROGRAMAS), shared by all sessions
// for the life of the process. Run: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPauvrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusAppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKNmPauvrWCF
    {
        private static readonly SqliteConnection mConexion = CrearBase();
        private String mUsuario;
        private Object mEmpresa;

        #region "Arranque del servidor"

        public static void Main(string[] args)
        {
            ServiceHost mHost = Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus en " + mHost.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int pPuerto)
        {
            var mHost = new ServiceHost(typeof(ServidorKactus), new Uri("net.tcp://localhost:" + pPuerto + "/KNmPauvrWCF"));
            TiposConocidosBehavior.Aplicar(mHost.AddServiceEndpoint(typeof(IKNmPauvrWCF), new NetTcpBinding(SecurityMode.Transport), ""));
            mHost.Open();
            return mHost;
        }

        private static SqliteConnection CrearBase()
        {
            var mBase = new SqliteConnection("Data Source=:memory:");
            mBase.Open();
            using (var mComando = new SqliteCommand("CREATE TABLE SALIDAS (CODPROG, USUARIO, FECHA); CREATE TABLE RMT (DATOS); CREATE TABLE PROGRAMAS (CODPROG, PATH)", mBase))
            {
                mComando.ExecuteNonQuery();
            }
            return mBase;
        }

        #endregion
        #region "Acceso a la base"

        // Ejecuta pStSql con pArgs ligados en orden a sus '?'. Una consulta devuelve hasta pMaximo
        // filas (-1: todas), cada una un object[]; otra sentencia devuelve null y pAfectadas.
        // Un error de la base llega al cliente como FaultException con su mensaje.
        private static object[] Ejecutar(String pStSql, IEnumerable<object> pArgs, int pMaximo, out int pAfectadas)
        {
            lock (mConexion)
            {
                try
                {
                    using (var mComando = new SqliteCommand(pStSql, mConexion))
                    {
                        foreach (object mArg in pArgs)
                        {
                            mComando.Parameters.Add(new SqliteParameter { Value = mArg });
                        }
                        using (SqliteDataReader mLector = mComando.ExecuteReader())
                        {
                            var mFilas = new List<object>();
                            bool mEsConsulta = mLector.FieldCount > 0;
                            while (mEsConsulta && mFilas.Count != pMaximo && mLector.Read())
                            {
                                var mFila = new object[mLector.FieldCount];
                                mLector.GetValues(mFila);
                                mFilas.Add(mFila.Select(mValor => mValor is DBNull ? null : mValor).ToArray());
                            }
                            mLector.Close();
                            pAfectadas = mLector.RecordsAffected;
                            return mEsConsulta ? mFilas.ToArray() : null;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        private static object[] Consultar(String pStSql, params object[] pArgs)
        {
            int mAfectadas;
            return Ejecutar(pStSql, pArgs, -1, out mAfectadas);
        }

        // La columna pIndice de cada fila de pStSql.
        private static object[] Columna(String pStSql, int pIndice, params object[] pArgs)
        {
            return Consultar(pStSql, pArgs).Select(mFila => ((object[])mFila)[pIndice]).ToArray();
        }

        private static object Primero(String pStSql, params object[] pArgs)
        {
            return Columna(pStSql, 0, pArgs).FirstOrDefault();
        }

        private static object[] Columnas(String pStProveedor)
        {
            return Columna("PRAGMA table_info(" + pStProveedor + ")", 1);
        }

        // Los parametros de un AS_*: null, "" o un object[], sin sus items "".
        private static object[] Parametros(object pParams)
        {
            return (pParams as object[] ?? new object[0]).Where(mParam => !"".Equals(mParam)).ToArray();
        }

        #endregion
        #region "Metodos de la Interface IAppServer"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var mErrores = new List<object>();
            foreach (object[] mFila in (object[])Delta)
            {
                try
                {
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + String.Join(", ", mFila.Select(mCampo => "?")) + ")", mFila);
                }
                catch (FaultException ex)
                {
                    mErrores.Add(ex.Message);
                }
            }
            ErrorCount = mErrores.Count;
            return ErrorCount == 0 ? null : mErrores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            int mAfectadas;
            object[] mFilas = Ejecutar(String.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Parametros(Params), Count, out mAfectadas);
            RecsOut = mFilas.Length;
            return mFilas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return new[] { Primero("SELECT COUNT(*) FROM " + ProviderName) }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            return Columna("SELECT name FROM sqlite_master WHERE type = 'table'", 0);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Parametros(Params));
        }

        #endregion
        #region "Metodos del servicio"

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN.Length < 2 || String.IsNullOrEmpty(pDataIN[0] as String) || String.IsNullOrEmpty(pDataIN[1] as String))
            {
                pStError = "Usuario o clave vacios: ingrese usuario y clave";
                return 1;
            }
            mUsuario = (String)pDataIN[0];
            pDataOUT = new object[] { mUsuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            mEmpresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { mUsuario, mEmpresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?)", pStCodProg, mUsuario, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Consultar("INSERT INTO RMT VALUES (?)", String.Join("|", pDataIN));
            return Convert.ToInt32(Primero("SELECT COUNT(*) FROM RMT"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(mPrograma => Primero("SELECT PATH FROM PROGRAMAS WHERE CODPROG = ?", mPrograma) ?? "").ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                int mAfectadas;
                pDataOUT = Ejecutar((String)pDataIN[0], pDataIN.Skip(1), -1, out mAfectadas) ?? new object[] { mAfectadas };
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion
    }
}
