// Stand-in for the EF6 provider for PostgreSQL (package EntityFramework6.Npgsql), which NuGet does not
// serve here: registration of invariant name "Npgsql", provider manifest and command definitions over Npgsql 4.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Xml;

namespace Npgsql.EF6
{
    /// <summary>
    /// Configuración de EF6 para PostgreSQL: [DbConfigurationType(typeof(NpgsqlConfiguracion))] en el contexto.
    /// </summary>
    public class NpgsqlConfiguracion : DbConfiguration
    {
        public NpgsqlConfiguracion()
        {
            SetProviderServices("Npgsql", NpgsqlServicios.Instancia);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetDefaultConnectionFactory(new NpgsqlFabricaConexiones());
        }
    }

    public class NpgsqlFabricaConexiones : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString) => new NpgsqlConnection(nameOrConnectionString);
    }

    public class NpgsqlServicios : DbProviderServices
    {
        public static readonly NpgsqlServicios Instancia = new NpgsqlServicios();
        // Built on first use: reading the manifest needs the DbConfiguration this provider is part of.
        static readonly Lazy<NpgsqlManifiesto> manifiesto = new Lazy<NpgsqlManifiesto>(() => new NpgsqlManifiesto());

        /// <summary>
        /// The token is fixed at "15" and the connection is never read in this stub, unlike the
        /// package's services, which take the token from the server version of the connection.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "15";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => manifiesto.Value;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var comando = new NpgsqlCommand();
            comando.CommandText = new GeneradorSql(comando).Generar(commandTree);
            return CreateCommandDefinition(comando);
        }

        // Store type name and DbType for each EDM primitive kind (casts, typed NULLs, parameters).
        internal static string TipoAlmacen(TypeUsage tipo)
        {
            switch (((PrimitiveType)tipo.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Guid: return "uuid";
                default: throw new NotSupportedException(tipo.EdmType.Name);
            }
        }

        internal static DbType TipoDb(TypeUsage tipo)
        {
            switch (((PrimitiveType)tipo.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.Single: return DbType.Single;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.String: return DbType.String;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.DateTimeOffset: return DbType.DateTimeOffset;
                case PrimitiveTypeKind.Time: return DbType.Time;
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                default: throw new NotSupportedException(tipo.EdmType.Name);
            }
        }
    }

    public class NpgsqlManifiesto : DbXmlEnabledProviderManifest
    {
        const string Xml = @"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='int2' PrimitiveTypeKind='Int16' />
    <Type Name='int4' PrimitiveTypeKind='Int32' />
    <Type Name='int8' PrimitiveTypeKind='Int64' />
    <Type Name='numeric' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='1000' DefaultValue='28' Constant='false' />
        <Scale Minimum='0' Maximum='1000' DefaultValue='0' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='float4' PrimitiveTypeKind='Single' />
    <Type Name='float8' PrimitiveTypeKind='Double' />
    <Type Name='bool' PrimitiveTypeKind='Boolean' />
    <Type Name='text' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength DefaultValue='1073741823' Constant='true' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='varchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='10485760' DefaultValue='10485760' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='timestamp' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='date' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='0' DefaultValue='0' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='bytea' PrimitiveTypeKind='Binary'>
      <FacetDescriptions>
        <MaxLength DefaultValue='1073741823' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='uuid' PrimitiveTypeKind='Guid' />
  </Types>
</ProviderManifest>";

        public NpgsqlManifiesto() : base(XmlReader.Create(new StringReader(Xml)))
        {
        }

        public override bool SupportsInExpression() => true;

        /// <summary>
        /// This stub throws for every information type, while the package's manifest returns
        /// readers for the store schema definition and mapping.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => throw new NotSupportedException(informationType);

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edm = StoreTypeNameToEdmPrimitiveType[storeType.EdmType.Name];
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    var largo = Faceta(storeType, "MaxLength");
                    return storeType.EdmType.Name == "varchar" && largo != null
                        ? TypeUsage.CreateStringTypeUsage(edm, true, false, (int)largo)
                        : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.Decimal:
                    var precision = Faceta(storeType, "Precision");
                    var escala = Faceta(storeType, "Scale");
                    return precision != null && escala != null
                        ? TypeUsage.CreateDecimalTypeUsage(edm, (byte)precision, (byte)escala)
                        : TypeUsage.CreateDecimalTypeUsage(edm);
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var nombre = NpgsqlServicios.TipoAlmacen(edmType);
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            if (kind == PrimitiveTypeKind.String)
            {
                // Strings with no max length map to text.
                var largo = Faceta(edmType, "MaxLength");
                return largo != null
                    ? TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, (int)largo)
                    : TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
            }
            var tipo = StoreTypeNameToStorePrimitiveType[nombre];
            if (kind == PrimitiveTypeKind.Decimal)
            {
                var precision = Faceta(edmType, "Precision");
                var escala = Faceta(edmType, "Scale");
                return precision != null && escala != null
                    ? TypeUsage.CreateDecimalTypeUsage(tipo, (byte)precision, (byte)escala)
                    : TypeUsage.CreateDecimalTypeUsage(tipo);
            }
            if (kind == PrimitiveTypeKind.Binary)
                return TypeUsage.CreateBinaryTypeUsage(tipo, false);
            return TypeUsage.CreateDefaultTypeUsage(tipo);
        }

        static object Faceta(TypeUsage tipo, string nombre) =>
            tipo.Facets.TryGetValue(nombre, false, out var faceta) && !faceta.IsUnbounded ? faceta.Value : null;
    }
}
