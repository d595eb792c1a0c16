/*
 * Looks up one web-service record in the AFPrivado data store and uses it to decrypt a caller's
 * encrypted user name and password. The record must match the given name and key and be valid for
 * today. The call returns the record's service code, the decrypted user and password, and an error
 * code. execute copies the inputs into fields, initialize binds single-element buffer arrays to
 * the cursor and sets today's date, executePrivate reads at most one row, and cleanup closes the
 * cursor. The helper class at the end supplies the SQL and fills those shared buffers from each
 * fetched row.
 */
using GeneXus;
using System;
using System.Threading;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Utils;

namespace GeneXus.Programs {
    public class aprc_cws_retornar_credenciales : GXProcedure {
        /// <summary>
        /// Builds its own context and loads the data stores. IsMain is true here, so cleanup also
        /// closes this context's connections.
        /// </summary>
        public aprc_cws_retornar_credenciales() {
            context = new GxContext();
            DataStoreUtil.LoadDataStores(context);
            dsAFPrivado = context.GetDataStore("AFPrivado");
            dsDefault = context.GetDataStore("Default");
            IsMain = true;
            context.SetDefaultTheme("TemaAdminLTE");
        }

        /// <summary>
        /// Shares the caller's context. IsMain is false, so cleanup leaves the caller's connections
        /// open.
        /// </summary>
        public aprc_cws_retornar_credenciales(IGxContext context) {
            this.context = context;
            IsMain = false;
            dsAFPrivado = context.GetDataStore("AFPrivado");
            dsDefault = context.GetDataStore("Default");
        }

        public void release() {

        }

        /// <summary>
        /// The outputs are reset before running. When no row matches, the caller gets 0, empty
        /// user, empty password and error code 1.
        /// </summary>
        public void execute(string aP0_Gx_UsuEnc, string aP1_Gx_PasEnc, string aP2_Gx_Key, string aP3_CWS_Nombre, out long aP4_Servicio, out string aP5_Usuario, out string aP6_clave, out short aP7_coderror) {
            this.Gx_UsuEnc = aP0_Gx_UsuEnc;
            this.Gx_PasEnc = aP1_Gx_PasEnc;
            this.Gx_Key = aP2_Gx_Key;
            this.AV10CWS_Nombre = aP3_CWS_Nombre;
            this.AV15Servicio = 0 ;
            this.AV16Usuario = "" ;
            this.AV8clave = "" ;
            this.AV9coderror = 0 ;
            initialize();
            executePrivate();
            aP4_Servicio = AV15Servicio;
            aP5_Usuario = AV16Usuario;
            aP6_clave = AV8clave;
            aP7_coderror = AV9coderror;
        }

        /// <summary>
        /// Returns the error code as the function result, while the code's out slot goes into the
        /// aP7_coderror field.
        /// </summary>
        public short executeUdp(string aP0_Gx_UsuEnc, string aP1_Gx_PasEnc, string aP2_Gx_Key, string aP3_CWS_Nombre, out long aP4_Servicio, out string aP5_Usuario, out string aP6_clave) {
            execute(aP0_Gx_UsuEnc, aP1_Gx_PasEnc, aP2_Gx_Key, aP3_CWS_Nombre, out aP4_Servicio, out aP5_Usuario, out aP6_clave, out aP7_coderror);
            return AV9coderror ;
        }

        /// <summary>
        /// Runs on a separate instance whose context takes the caller's submit configuration. That
        /// instance is initialized here and then queued on the thread pool with the current culture
        /// propagated, and this method returns without waiting for it.
        /// </summary>
        public void executeSubmit(string aP0_Gx_UsuEnc, string aP1_Gx_PasEnc, string aP2_Gx_Key, string aP3_CWS_Nombre, out long aP4_Servicio, out string aP5_Usuario, out string aP6_clave, out short aP7_coderror) {
            aprc_cws_retornar_credenciales objaprc_cws_retornar_credenciales;
            objaprc_cws_retornar_credenciales = new aprc_cws_retornar_credenciales();
            objaprc_cws_retornar_credenciales.Gx_UsuEnc = aP0_Gx_UsuEnc;
            objaprc_cws_retornar_credenciales.Gx_PasEnc = aP1_Gx_PasEnc;
            objaprc_cws_retornar_credenciales.Gx_Key = aP2_Gx_Key;
            objaprc_cws_retornar_credenciales.AV10CWS_Nombre = aP3_CWS_Nombre;
            objaprc_cws_retornar_credenciales.AV15Servicio = 0 ;
            objaprc_cws_retornar_credenciales.AV16Usuario = "" ;
            objaprc_cws_retornar_credenciales.AV8clave = "" ;
            objaprc_cws_retornar_credenciales.AV9coderror = 0 ;
            objaprc_cws_retornar_credenciales.context.SetSubmitInitialConfig(context);
            objaprc_cws_retornar_credenciales.initialize();
            ThreadPool.QueueUserWorkItem( PropagateCulture(new WaitCallback( executePrivateCatch )),objaprc_cws_retornar_credenciales);
            aP4_Servicio = AV15Servicio;
            aP5_Usuario = AV16Usuario;
            aP6_clave = AV8clave;
            aP7_coderror = AV9coderror;
        }

        /// <summary>
        /// stateInfo is the instance queued by executeSubmit. executePrivate catches its own
        /// errors, so this handler only sees exceptions that escape it, such as ones from cleanup;
        /// these are logged under "Design" and rethrown.
        /// </summary>
        void executePrivateCatch( object stateInfo )
        {
           try
           {
              ((aprc_cws_retornar_credenciales)stateInfo).executePrivate();
           }
           catch ( Exception e )
           {
              GXUtil.SaveToEventLog( "Design", e);
              throw e ;
           }
        }

        void executePrivate() {
            // Starts at 1 so that a query returning no rows leaves 1 as the result.
            AV9coderror = 1;
            try
            {
               /* Start For Each Line */
               /* Using cursor P004O2 */
               pr_afprivado.execute(0, new Object[] {Gx_date, Gx_Key, AV10CWS_Nombre});
               // Status 101 ends the loop. Because of the break below, the body runs at most once,
               // so only the first matching row by CWS_WebServiceId is used.
               while ( (pr_afprivado.getStatus(0) != 101) )
               {
                  // The P004O2 arrays hold the current row at index 0, as written by getResults.
                  // The n-prefixed flags record which columns were null.
                  A49CWS_WebServiceId = P004O2_A49CWS_WebServiceId[0];
                  A265CWS_WSS_FCHFIN = P004O2_A265CWS_WSS_FCHFIN[0];
                  n265CWS_WSS_FCHFIN = P004O2_n265CWS_WSS_FCHFIN[0];
                  A285CWS_WSS_FCHINI = P004O2_A285CWS_WSS_FCHINI[0];
                  n285CWS_WSS_FCHINI = P004O2_n285CWS_WSS_FCHINI[0];
                  A50CWS_Nombre = P004O2_A50CWS_Nombre[0];
                  n50CWS_Nombre = P004O2_n50CWS_Nombre[0];
                  A52CWS_KEY_WS = P004O2_A52CWS_KEY_WS[0];
                  n52CWS_KEY_WS = P004O2_n52CWS_KEY_WS[0];
                  A51CWS_AFSerCod = P004O2_A51CWS_AFSerCod[0];
                  A53CWS_KEY_WS_Priv = P004O2_A53CWS_KEY_WS_Priv[0];
                  n53CWS_KEY_WS_Priv = P004O2_n53CWS_KEY_WS_Priv[0];
                  A50CWS_Nombre = P004O2_A50CWS_Nombre[0];
                  n50CWS_Nombre = P004O2_n50CWS_Nombre[0];
                  A52CWS_KEY_WS = P004O2_A52CWS_KEY_WS[0];
                  n52CWS_KEY_WS = P004O2_n52CWS_KEY_WS[0];
                  A53CWS_KEY_WS_Priv = P004O2_A53CWS_KEY_WS_Priv[0];
                  n53CWS_KEY_WS_Priv = P004O2_n53CWS_KEY_WS_Priv[0];
                  AV15Servicio = A51CWS_AFSerCod;
                  // Only the row's private key is passed to Decrypt64; the public key Gx_Key is
                  // used solely to select the row.
                  AV16Usuario = this.Decrypt64( Gx_UsuEnc, A53CWS_KEY_WS_Priv);
                  AV8clave = this.Decrypt64( Gx_PasEnc, A53CWS_KEY_WS_Priv);
                  // Set only after both values are decrypted, so an exception from either decrypt
                  // leaves the code at 2 from the catch.
                  AV9coderror = 0;
                  /* Exiting from a For First loop. */
                  break;
               }
               // This line sits inside the try, so an exception thrown while fetching skips it.
               // cleanup still runs afterwards and closes the cursor.
               pr_afprivado.close(0);
            }
            catch(Exception e)
            {
               // The message is stored but not returned by execute; callers only see code 2.
               AV14msgerror = e.Message;
               AV9coderror = 2;
            }
            // cleanup runs on every path. It closes the cursor, and closes connections only when
            // this instance owns its context.
            this.cleanup();
         }

         /// <summary>
         /// Closes the cursor, closes connections only for a self-owned context, then calls
         /// exitApplication.
         /// </summary>
         public override void cleanup( )
         {
            CloseOpenCursors();
            if ( IsMain )
            {
               context.CloseConnections();
            }
            exitApplication();
         }

         protected void CloseOpenCursors( )
         {
            // Cursor 0 is the only cursor; closing it here follows the earlier close in
            // executePrivate on the normal path.
            pr_afprivado.close(0);
         }

         /// <summary>
         /// Must run before executePrivate because it creates pr_afprivado, and the order of the
         /// bound arrays fixes the buf indexes 0 to 11 used in getResults.
         /// </summary>
         public override void initialize( )
         {
            scmdbuf = "";
            Gx_date = DateTime.MinValue;
            P004O2_A49CWS_WebServiceId = new long[1] ;
            P004O2_A265CWS_WSS_FCHFIN = new DateTime[] {DateTime.MinValue} ;
            P004O2_n265CWS_WSS_FCHFIN = new bool[] {false} ;
            P004O2_A285CWS_WSS_FCHINI = new DateTime[] {DateTime.MinValue} ;
            P004O2_n285CWS_WSS_FCHINI = new bool[] {false} ;
            P004O2_A50CWS_Nombre = new string[] {""} ;
            P004O2_n50CWS_Nombre = new bool[] {false} ;
            P004O2_A52CWS_KEY_WS = new string[] {""} ;
            P004O2_n52CWS_KEY_WS = new bool[] {false} ;
            P004O2_A51CWS_AFSerCod = new long[1] ;
            P004O2_A53CWS_KEY_WS_Priv = new string[] {""} ;
            P004O2_n53CWS_KEY_WS_Priv = new bool[] {false} ;
            A265CWS_WSS_FCHFIN = DateTime.MinValue;
            A285CWS_WSS_FCHINI = DateTime.MinValue;
            A50CWS_Nombre = "";
            A52CWS_KEY_WS = "";
            A53CWS_KEY_WS_Priv = "";
            AV14msgerror = "";
            pr_afprivado = new DataStoreProvider(context, new aprc_cws_retornar_credenciales__afprivado(),
               new Object[][] {
                   new Object[] {
                  P004O2_A49CWS_WebServiceId, P004O2_A265CWS_WSS_FCHFIN, P004O2_n265CWS_WSS_FCHFIN, P004O2_A285CWS_WSS_FCHINI, P004O2_n285CWS_WSS_FCHINI, P004O2_A50CWS_Nombre, P004O2_n50CWS_Nombre, P004O2_A52CWS_KEY_WS, P004O2_n52CWS_KEY_WS, P004O2_A51CWS_AFSerCod,
                  P004O2_A53CWS_KEY_WS_Priv, P004O2_n53CWS_KEY_WS_Priv
                  }
               }
            );
            /* GeneXus formulas. */
            Gx_date = DateTimeUtil.Today( context);
            Gx_date = DateTimeUtil.Today( context);
            // Clears any earlier error state on the context before the query runs.
            context.Gx_err = 0;
         }

         /// <summary>
         /// 0 means success, 1 means no matching row, 2 means an exception was caught.
         /// </summary>
         private short AV9coderror ;
         private long A49CWS_WebServiceId ;
         private long A51CWS_AFSerCod ;
         private long AV15Servicio ;
         private string scmdbuf ;
         private DateTime Gx_date ;
         private DateTime A265CWS_WSS_FCHFIN ;
         private DateTime A285CWS_WSS_FCHINI ;
         private bool n265CWS_WSS_FCHFIN ;
         private bool n285CWS_WSS_FCHINI ;
         private bool n50CWS_Nombre ;
         private bool n52CWS_KEY_WS ;
         private bool n53CWS_KEY_WS_Priv ;
         /// <summary>
         /// Encrypted user name from the caller; Gx_PasEnc below is the encrypted password, both
         /// decrypted with CWS_KEY_WS_Priv.
         /// </summary>
         private string Gx_UsuEnc ;
         private string Gx_PasEnc ;
         /// <summary>
         /// Compared against the CWS_KEY_WS column to select the record.
         /// </summary>
         private string Gx_Key ;
         private string AV10CWS_Nombre ;
         private string A50CWS_Nombre ;
         private string A52CWS_KEY_WS ;
         private string A53CWS_KEY_WS_Priv ;
         private string AV16Usuario ;
         private string AV8clave ;
         private string AV14msgerror ;
         private IGxDataStore dsAFPrivado;
         private IGxDataStore dsDefault;
         /// <summary>
         /// Created in initialize; executes and closes cursor 0 against AFPrivado.
         /// </summary>
         private IDataStoreProvider pr_afprivado ;
         /// <summary>
         /// One-element buffers that getResults overwrites for each fetched row.
         /// </summary>
         private long[] P004O2_A49CWS_WebServiceId ;
         private DateTime[] P004O2_A265CWS_WSS_FCHFIN ;
         private bool[] P004O2_n265CWS_WSS_FCHFIN ;
         private DateTime[] P004O2_A285CWS_WSS_FCHINI ;
         private bool[] P004O2_n285CWS_WSS_FCHINI ;
         private string[] P004O2_A50CWS_Nombre ;
         private bool[] P004O2_n50CWS_Nombre ;
         private string[] P004O2_A52CWS_KEY_WS ;
         private bool[] P004O2_n52CWS_KEY_WS ;
         private long[] P004O2_A51CWS_AFSerCod ;
         private string[] P004O2_A53CWS_KEY_WS_Priv ;
         private bool[] P004O2_n53CWS_KEY_WS_Priv ;
         /// <summary>
         /// Fields that receive out values when executeUdp calls execute.
         /// </summary>
         private long aP4_Servicio ;
         private string aP5_Usuario ;
         private string aP6_clave ;
         private short aP7_coderror ;
   }

   public class aprc_cws_retornar_credenciales__afprivado : IDataStoreHelper
   {
      public string getDataStoreName( )
      {
         return "AFPrivado";
      }

      /// <summary>
      /// Rows must match name and key, and today must lie between CWS_WSS_FCHINI and CWS_WSS_FCHFIN
      /// with both ends inclusive. A row whose period ends today still matches, while a row with a
      /// null start or end date never matches under SQL comparison rules.
      /// </summary>
      public ForEachCursor[] getCursors( )
      {
         return new ForEachCursor[] {
             new ForEachCursor("SELECT [CWS_WebServiceId], [CWS_WSS_FCHFIN], [CWS_WSS_FCHINI], [CWS_Nombre], [CWS_KEY_WS], [CWS_AFSerCod], [CWS_KEY_WS_Priv] FROM [CWS_WebService] WHERE ([CWS_Nombre] = @AV10CWS_Nombre) AND ([CWS_KEY_WS] = @Gx_Key) AND ([CWS_WSS_FCHINI] <= date(@Gx_date)) AND ([CWS_WSS_FCHFIN] >= date(@Gx_date)) ORDER BY [CWS_WebServiceId]", new string[] {"@Gx_date", "@Gx_Key", "@AV10CWS_Nombre"})
         };
      }

      /// <summary>
      /// Column numbers are 1-based in SELECT order. Each nullable value is followed by its wasNull
      /// flag; CWS_WebServiceId and CWS_AFSerCod have none.
      /// </summary>
      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         // Only cursor 0 is handled; any other cursor number leaves buf untouched.
         switch ( cursor )
         {
               case 0 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((DateTime[]) buf[1])[0] = rslt.getGXDate(2);
                  ((bool[]) buf[2])[0] = rslt.wasNull(2);
                  ((DateTime[]) buf[3])[0] = rslt.getGXDate(3);
                  ((bool[]) buf[4])[0] = rslt.wasNull(3);
                  ((string[]) buf[5])[0] = rslt.getVarchar(4);
                  ((bool[]) buf[6])[0] = rslt.wasNull(4);
                  ((string[]) buf[7])[0] = rslt.getVarchar(5);
                  ((bool[]) buf[8])[0] = rslt.wasNull(5);
                  ((long[]) buf[9])[0] = rslt.getLong(6);
                  ((string[]) buf[10])[0] = rslt.getVarchar(7);
                  ((bool[]) buf[11])[0] = rslt.wasNull(7);
                  return;
         }
      }
   }

}
