// Stand-in de Microsoft SQL Server, que estas maquinas no pueden correr (stubs/, no es parte del producto).
// Habla la parte de TDS 7.4 que usa aqui System.Data.SqlClient: PRELOGIN sin cifrado, LOGIN7 y llamadas
// RPC a procedimientos almacenados. Cada login abre una conexion a MariaDB con el usuario, la clave y la
// base del login; cada RPC llama al procedimiento de MariaDB del mismo nombre y devuelve sus tablas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MySqlConnector;

namespace SqlServer
{
    class Program
    {
        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 1433;
            // This stub listens only on the loopback address, while SQL Server listens on every
            // address configured for it.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Console.WriteLine("Stand-in de SQL Server en 127.0.0.1:" + puerto);
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                Task.Run(() => new Sesion(cliente).Atender());
            }
        }
    }

    class Sesion
    {
        static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private TcpClient cliente;
        private NetworkStream red;
        private MySqlConnection mariaDb;
        private int tamañoPaquete = 4096;

        public Sesion(TcpClient cliente)
        {
            this.cliente = cliente;
        }

        public void Atender()
        {
            using (cliente)
            {
                red = cliente.GetStream();
                try
                {
                    byte tipo;
                    byte[] mensaje;
                    while ((mensaje = LeerMensaje(out tipo)) != null)
                    {
                        if (tipo == 0x12)
                        {
                            Enviar(Prelogin());
                        }
                        else if (tipo == 0x10)
                        {
                            if (!Login(mensaje))
                            {
                                return;
                            }
                        }
                        else if (tipo == 0x03)
                        {
                            Enviar(Rpc(mensaje));
                        }
                        else
                        {
                            // Any other message type, such as a SQL batch (0x01) or an attention
                            // (0x06), ends the session here, whereas SQL Server runs batches and
                            // answers attentions.
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                finally
                {
                    mariaDb?.Dispose();
                }
            }
        }

        private byte[] LeerMensaje(out byte tipo)
        {
            MemoryStream mensaje = new MemoryStream();
            byte[] cabecera = new byte[8];
            tipo = 0;
            while (true)
            {
                if (!Leer(cabecera))
                {
                    return null;
                }
                tipo = cabecera[0];
                byte[] datos = new byte[((cabecera[2] << 8) | cabecera[3]) - 8];
                if (!Leer(datos))
                {
                    return null;
                }
                mensaje.Write(datos);
                if ((cabecera[1] & 0x01) != 0)
                {
                    return mensaje.ToArray();
                }
            }
        }

        private bool Leer(byte[] destino)
        {
            int leidos = 0;
            while (leidos < destino.Length)
            {
                int n = red.Read(destino, leidos, destino.Length - leidos);
                if (n == 0)
                {
                    return false;
                }
                leidos += n;
            }
            return true;
        }

        private void Enviar(byte[] respuesta)
        {
            int porPaquete = tamañoPaquete - 8;
            byte idPaquete = 1;
            for (int inicio = 0; inicio == 0 || inicio < respuesta.Length; inicio += porPaquete)
            {
                int largo = Math.Min(porPaquete, respuesta.Length - inicio);
                byte[] paquete = new byte[largo + 8];
                paquete[0] = 0x04;
                paquete[1] = (byte)(inicio + largo >= respuesta.Length ? 0x01 : 0x00);
                paquete[2] = (byte)((largo + 8) >> 8);
                paquete[3] = (byte)(largo + 8);
                paquete[6] = idPaquete++;
                Array.Copy(respuesta, inicio, paquete, 8, largo);
                red.Write(paquete);
            }
        }

        private byte[] Prelogin()
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS; 5 opciones de 5 bytes y el 0xFF.
            return new byte[]
            {
                0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00
            };
        }

        private bool Login(byte[] m)
        {
            int paquetePedido = BitConverter.ToInt32(m, 8);
            string usuario = Cadena(m, 40);
            string baseDatos = Cadena(m, 68);
            byte[] clave = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < clave.Length; i++)
            {
                byte b = (byte)(m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5);
                clave[i] = (byte)((b << 4) | (b >> 4));
            }
            MemoryStream salida = new MemoryStream();
            BinaryWriter w = new BinaryWriter(salida);
            try
            {
                mariaDb = new MySqlConnection(new MySqlConnectionStringBuilder
                {
                    Server = "127.0.0.1",
                    UserID = usuario,
                    Password = Encoding.Unicode.GetString(clave),
                    Database = baseDatos,
                    TreatTinyAsBoolean = false
                }.ConnectionString);
                mariaDb.Open();
            }
            catch (MySqlException)
            {
                Error(w, 18456, 1, 14, "Login failed for user '" + usuario + "'.");
                Fin(w, 0xFD, 0x0002, 0, 0);
                Enviar(salida.ToArray());
                return false;
            }
            EnvChange(w, 1, BVarChar(baseDatos), BVarChar(""));
            EnvChange(w, 7, [5, .. Intercalacion], [0]);
            EnvChange(w, 4, BVarChar(paquetePedido.ToString()), BVarChar(tamañoPaquete.ToString()));
            byte[] programa = BVarChar("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + programa.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            w.Write(programa);
            w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            Fin(w, 0xFD, 0, 0, 0);
            Enviar(salida.ToArray());
            tamañoPaquete = paquetePedido;
            return true;
        }

        private byte[] Rpc(byte[] m)
        {
            int pos = BitConverter.ToInt32(m, 0);
            int largoNombre = BitConverter.ToUInt16(m, pos);
            string procedimiento = Encoding.Unicode.GetString(m, pos + 2, largoNombre * 2);
            pos += 2 + largoNombre * 2 + 2;
            Dictionary<string, object> recibidos = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (pos < m.Length)
            {
                string nombre = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2).TrimStart('@');
                pos += 1 + m[pos] * 2 + 1;
                // Only NVARCHAR parameters (type 0xE7) are read, and any other type throws and
                // closes the connection, whereas SQL Server accepts every RPC parameter type.
                if (m[pos] != 0xE7)
                {
                    throw new NotSupportedException("Tipo de parametro no soportado: " + m[pos]);
                }
                ushort largoMaximo = BitConverter.ToUInt16(m, pos + 1);
                pos += 1 + 2 + 5;
                MemoryStream valor = new MemoryStream();
                bool nulo;
                if (largoMaximo == 0xFFFF)
                {
                    nulo = BitConverter.ToUInt64(m, pos) == ulong.MaxValue;
                    pos += 8;
                    for (int trozo = nulo ? 0 : BitConverter.ToInt32(m, pos); trozo > 0; trozo = BitConverter.ToInt32(m, pos))
                    {
                        valor.Write(m, pos + 4, trozo);
                        pos += 4 + trozo;
                    }
                    pos += nulo ? 0 : 4;
                }
                else
                {
                    int largo = BitConverter.ToUInt16(m, pos);
                    nulo = largo == 0xFFFF;
                    valor.Write(m, pos + 2, nulo ? 0 : largo);
                    pos += 2 + (nulo ? 0 : largo);
                }
                recibidos[nombre] = nulo ? DBNull.Value : Encoding.Unicode.GetString(valor.ToArray());
            }

            MemoryStream salida = new MemoryStream();
            BinaryWriter w = new BinaryWriter(salida);
            try
            {
                List<string> declarados = ParametrosDeclarados(procedimiento);
                if (declarados == null)
                {
                    Error(w, 2812, 62, 16, "Could not find stored procedure '" + procedimiento + "'.");
                    Fin(w, 0xFE, 0x0002, 0xE0, 0);
                    return salida.ToArray();
                }
                MySqlCommand llamada = new MySqlCommand("", mariaDb);
                List<string> marcas = new List<string>();
                for (int i = 0; i < declarados.Count; i++)
                {
                    object valor;
                    marcas.Add("@p" + i);
                    // Parameters are matched to the procedure's declared ones by name, ignoring
                    // case. A missing one is passed as NULL and an unknown one is dropped, whereas
                    // SQL Server reports an error for an unknown parameter and for a missing one
                    // that has no default.
                    llamada.Parameters.AddWithValue("@p" + i, recibidos.TryGetValue(declarados[i], out valor) ? valor : DBNull.Value);
                }
                llamada.CommandText = "CALL `" + procedimiento.Replace("`", "``") + "`(" + string.Join(", ", marcas) + ")";
                using (MySqlDataReader lector = llamada.ExecuteReader())
                {
                    do
                    {
                        if (lector.FieldCount > 0)
                        {
                            EscribirTabla(w, lector);
                        }
                    }
                    while (lector.NextResult());
                }
                w.Write((byte)0x79);
                // The return status is always 0 here, unlike SQL Server, which sends the value of
                // the procedure's RETURN statement.
                w.Write(0);
                Fin(w, 0xFE, 0, 0xE0, 0);
            }
            catch (MySqlException ex)
            {
                // Every MariaDB failure is reported as error number 50000 with MariaDB's own
                // message, not with the error numbers SQL Server would give.
                Error(w, 50000, 1, 16, ex.Message);
                Fin(w, 0xFE, 0x0002, 0xE0, 0);
            }
            return salida.ToArray();
        }

        private List<string> ParametrosDeclarados(string procedimiento)
        {
            MySqlCommand consulta = new MySqlCommand(
                "SELECT p.PARAMETER_NAME FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p " +
                "ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME AND p.ROUTINE_TYPE = 'PROCEDURE' " +
                "WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_NAME = @nombre AND r.ROUTINE_TYPE = 'PROCEDURE' " +
                "ORDER BY p.ORDINAL_POSITION", mariaDb);
            consulta.Parameters.AddWithValue("@nombre", procedimiento);
            List<string> declarados = null;
            using (MySqlDataReader lector = consulta.ExecuteReader())
            {
                while (lector.Read())
                {
                    declarados = declarados ?? new List<string>();
                    if (!lector.IsDBNull(0))
                    {
                        declarados.Add(lector.GetString(0));
                    }
                }
            }
            return declarados;
        }

        private void EscribirTabla(BinaryWriter w, MySqlDataReader lector)
        {
            bool[] enteros = new bool[lector.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)lector.FieldCount);
            for (int i = 0; i < lector.FieldCount; i++)
            {
                Type tipo = lector.GetFieldType(i);
                // Integer columns are sent as 8-byte INTN and every other column as NVARCHAR(MAX)
                // text, so dates and decimals arrive as strings, unlike SQL Server, which
                // describes each column with its own type.
                enteros[i] = tipo == typeof(long) || tipo == typeof(int) || tipo == typeof(short) || tipo == typeof(sbyte)
                    || tipo == typeof(uint) || tipo == typeof(ushort) || tipo == typeof(byte);
                w.Write(0);
                w.Write((ushort)0x0001);
                if (enteros[i])
                {
                    w.Write(new byte[] { 0x26, 0x08 });
                }
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Intercalacion);
                }
                w.Write(BVarChar(lector.GetName(i)));
            }
            long filas = 0;
            while (lector.Read())
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < lector.FieldCount; i++)
                {
                    if (enteros[i])
                    {
                        w.Write((byte)(lector.IsDBNull(i) ? 0 : 8));
                        if (!lector.IsDBNull(i))
                        {
                            w.Write(Convert.ToInt64(lector.GetValue(i)));
                        }
                    }
                    else if (lector.IsDBNull(i))
                    {
                        w.Write(ulong.MaxValue);
                    }
                    else
                    {
                        byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(lector.GetValue(i), CultureInfo.InvariantCulture));
                        w.Write((ulong)texto.Length);
                        if (texto.Length > 0)
                        {
                            w.Write(texto.Length);
                            w.Write(texto);
                        }
                        w.Write(0);
                    }
                }
                filas++;
            }
            Fin(w, 0xFF, 0x0011, 0xC1, filas);
        }

        private static string Cadena(byte[] m, int posicion)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, posicion), BitConverter.ToUInt16(m, posicion + 2) * 2);
        }

        private static byte[] BVarChar(string texto)
        {
            byte[] datos = new byte[1 + texto.Length * 2];
            datos[0] = (byte)texto.Length;
            Encoding.Unicode.GetBytes(texto, 0, texto.Length, datos, 1);
            return datos;
        }

        private static void EnvChange(BinaryWriter w, byte tipo, byte[] nuevo, byte[] anterior)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + nuevo.Length + anterior.Length));
            w.Write(tipo);
            w.Write(nuevo);
            w.Write(anterior);
        }

        private static void Error(BinaryWriter w, int numero, byte estado, byte clase, string mensaje)
        {
            byte[] servidor = BVarChar("127.0.0.1");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + mensaje.Length * 2 + servidor.Length + 1 + 4));
            w.Write(numero);
            w.Write(estado);
            w.Write(clase);
            w.Write((ushort)mensaje.Length);
            w.Write(Encoding.Unicode.GetBytes(mensaje));
            w.Write(servidor);
            w.Write((byte)0);
            w.Write(1);
        }

        private static void Fin(BinaryWriter w, byte token, ushort estado, ushort comando, long filas)
        {
            w.Write(token);
            w.Write(estado);
            w.Write(comando);
            w.Write(filas);
        }
    }
}
