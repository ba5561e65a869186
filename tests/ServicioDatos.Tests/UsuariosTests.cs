/*
 * Tests user accounts. It covers adding a user and refusing a duplicate name, and loading a user
 * with its cash boxes and desktop settings. It also covers logging in against the global user
 * table and generating access user names for a consorcio's units.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class UsuariosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public UsuariosTests(Servicio s) { this.s = s; }

        [Fact]
        public void AgregarUsuarioNuevoYCargarloConSuCajaYEscritorio()
        {
            var usuario = new { schema = s.Esquema, idCaja = 2, codigo = "ana", nombre = "Ana", pass = "secreta", nivel = 4, idAdministracion = 7 };
            // The reply is a Key/Value pair: Key is the success flag and Value carries the message
            // when the add is refused.
            Assert.True((bool)s.Llamar("AgregarUsuarioNuevo", usuario)["Key"]);
            var repetido = s.Llamar("AgregarUsuarioNuevo", usuario);
            Assert.False((bool)repetido["Key"]);
            Assert.Equal("El nombre de usuario ya está registrado. Debe ingresar uno diferente.", (string)repetido["Value"]);

            // The name is sent padded with spaces, and the test expects it to still find the user.
            var u = s.Llamar("CargarUsuarioPorNombreSchema", new { schema = s.Esquema, nombre = " ana " });
            Assert.Equal("Ana", (string)u["DS_USUARIO"]);
            Assert.Equal(2, (int)u["usuarios_caja"].Single()["ID_CAJA"]);
            // The test expects three desktop settings on a newly added user.
            Assert.Equal(3, u["configuracion_escritorio"].Count());
        }

        [Fact]
        public void IniciarSesionConLaClaveDaElUsuarioYSinEllaONoSiSuConsorcioEstaInactivo()
        {
            // The schema's numeric suffix doubles as the user id, so fixtures running at the same
            // time use different rows of the shared adminglobal table.
            var id = int.Parse(s.Esquema.Substring("administracion_".Length));
            var nombre = "login" + id;
            // The delete first clears any row left with the same id. The password is stored as the
            // hex SHA-256 of the secret.
            s.Sql("DELETE FROM adminglobal.usuarios WHERE \"ID_USUARIO\" = @p1;" +
                  "INSERT INTO adminglobal.usuarios (\"ID_USUARIO\", \"CD_USUARIO\", \"DS_PASS\", nivel, \"dbAdmin\", \"idConsorcio\") VALUES (@p1, @p2, encode(sha256('c1a5e'), 'hex'), 2, @p3, 1);" +
                  "INSERT INTO usuarios_caja (\"ID\", \"ID_USUARIO\", \"ID_CAJA\") VALUES (100, @p1, 3);" +
                  "INSERT INTO consorcios (\"CD_CONSORCIO\", activo) VALUES (1, true)", id, nombre, s.Esquema);

            var u = s.Llamar("IniciarSesion", new { nombre, clave = "c1a5e" });
            Assert.Equal(id, (int)u["ID_USUARIO"]);
            Assert.Equal(3, (int)u["usuarios_caja"].Single()["ID_CAJA"]);
            Assert.Equal(JTokenType.Null, s.Llamar("IniciarSesion", new { nombre, clave = "otra" }).Type);
            // The stored hash is no password
            var hash = (string)s.Valor("SELECT \"DS_PASS\" FROM adminglobal.usuarios WHERE \"ID_USUARIO\" = @p1", id);
            Assert.Equal(JTokenType.Null, s.Llamar("IniciarSesion", new { nombre, clave = hash }).Type);

            // Deactivating the user's consorcio blocks login even with the right password.
            s.Sql("UPDATE consorcios SET activo = false");
            Assert.Equal(JTokenType.Null, s.Llamar("IniciarSesion", new { nombre, clave = "c1a5e" }).Type);
            // An unknown id yields a JSON null rather than an error.
            Assert.Equal(JTokenType.Null, s.Llamar("CargarUsuarioSinAsociacionesPorId", new { idUsuario = -5 }).Type);
        }

        [Fact]
        public void UsuariosDeAccesoSeComparanPorElNombreQueQuedan()
        {
            // User 7_1_0001_Gomez already exists and matches the name built for unit 0001 from
            // administration 7, consorcio 1, unit number and first word of the name.
            s.Sql(@"INSERT INTO unidades (""ID_UNIDAD"", ""CD_CONSORCIO"", ""NO_UNIDAD"", ""DS_LIQUIDACION_NOMBRE"") VALUES ('0001-0001', 1, '0001', 'Gomez Juan'), ('0001-0002', 1, '0002', 'Paz');
                    INSERT INTO usuarios (""ID_USUARIO"", ""CD_USUARIO"") VALUES (50, '7_1_0001_Gomez')");
            var usuarios = s.Llamar("GenerarUsuariosAcceso", new { schema = s.Esquema, idConsorcio = 1, idAdministracion = 7 });
            // Pass is true for the name that already exists and false for the new one.
            Assert.Equal(new[] { "7_1_0001_Gomez true", "7_1_0002_Paz false" }, usuarios.Select(u => u["Nombre"] + " " + u["Pass"]));
        }
    }
}
