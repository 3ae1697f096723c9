// Stand-in for the EntityFramework6.Npgsql provider, written for this project (NuGet serves no EF6
// provider for PostgreSQL). It covers only what the Jaldatia.Totem database-first contexts need:
// the provider services (invariant name "Npgsql"), the provider manifest and the command definitions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace Npgsql.EntityFrameworkStandIn
{
    /// <summary>EF6 provider services for invariant name "Npgsql"; connections and commands are Npgsql's own.</summary>
    public sealed class NpgsqlServices : DbProviderServices
    {
        /// <summary>EF finds the provider through this static member.</summary>
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        public const string ManifestToken = "9.5";

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is always 9.5 and the connection is never read, whereas
            // EntityFramework6.Npgsql takes the token from the connected server's version.
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored, so every token gets the same manifest; EntityFramework6.Npgsql
            // builds the manifest for the token's server version.
            return NpgsqlManifest.Instance;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var parameters = new List<ParameterSpec>();
            foreach (var p in commandTree.Parameters)
            {
                parameters.Add(new ParameterSpec(p.Key, p.Value, null));
            }

            var sql = SqlGenerator.Generate(commandTree, parameters);
            return new NpgsqlCommandDefinition(sql, parameters);
        }

        /// <summary>Answered truthfully by connecting: false only when PostgreSQL says the database is missing.</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            if (connection.State == ConnectionState.Open)
            {
                return true;
            }

            using (var probe = new NpgsqlConnection(connection.ConnectionString))
            {
                try
                {
                    probe.Open();
                    return true;
                }
                catch (PostgresException e) when (e.SqlState == "3D000")
                {
                    return false;
                }
            }
        }
    }

    /// <summary>A parameter of a generated command: from the tree (value set later by EF) or from a constant.</summary>
    internal sealed class ParameterSpec
    {
        public ParameterSpec(string name, TypeUsage type, object value)
        {
            Name = name;
            DbType = ToDbType(type);
            Value = value;
        }

        public string Name { get; }
        public DbType DbType { get; }
        public object Value { get; }

        private static DbType ToDbType(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            switch (primitive == null ? PrimitiveTypeKind.String : primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.String: return DbType.String;
                // Only Int32, Int64, Boolean, DateTime and String map to a DbType, so a parameter
                // or non-inlined constant of any other kind, such as decimal or Guid, throws here,
                // whereas EntityFramework6.Npgsql accepts those types.
                default: throw new NotSupportedException("Parameter type " + type.EdmType.Name + " is not supported by this provider stand-in.");
            }
        }
    }

    /// <summary>Builds a fresh NpgsqlCommand from the generated SQL each time EF asks for one.</summary>
    internal sealed class NpgsqlCommandDefinition : DbCommandDefinition
    {
        private readonly string sql;
        private readonly List<ParameterSpec> parameters;

        public NpgsqlCommandDefinition(string sql, List<ParameterSpec> parameters)
        {
            this.sql = sql;
            this.parameters = parameters;
        }

        public override DbCommand CreateCommand()
        {
            var command = new NpgsqlCommand(sql);
            foreach (var p in parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(p.Name, p.DbType) { Value = p.Value ?? DBNull.Value });
            }

            return command;
        }
    }

    /// <summary>The store types of ProviderManifest.xml and their mapping to and from EDM types.</summary>
    internal sealed class NpgsqlManifest : DbXmlEnabledProviderManifest
    {
        public static readonly NpgsqlManifest Instance = new NpgsqlManifest();

        private NpgsqlManifest()
            : base(XmlReader.Create(typeof(NpgsqlManifest).Assembly.GetManifestResourceStream("NpgsqlEntityFramework.ProviderManifest.xml")))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every request throws, including the store schema definition and mapping that
            // EntityFramework6.Npgsql returns, so store schema queries cannot be answered.
            throw new ProviderIncompatibleException("The Npgsql provider stand-in has no " + informationType + ".");
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            var edm = PrimitiveType.GetEdmPrimitiveType(kind);
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    Facet maxLength;
                    if (storeType.EdmType.Name == "varchar"
                        && storeType.Facets.TryGetValue("MaxLength", false, out maxLength)
                        && !maxLength.IsUnbounded && maxLength.Value != null)
                    {
                        return TypeUsage.CreateStringTypeUsage(edm, true, false, (int)maxLength.Value);
                    }

                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Int32: return Store("int4");
                case PrimitiveTypeKind.Int64: return Store("int8");
                case PrimitiveTypeKind.Boolean: return Store("bool");
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["timestamp"], null);
                case PrimitiveTypeKind.String:
                    // Strings always map to unbounded text and the MaxLength facet is dropped,
                    // unlike EntityFramework6.Npgsql, which can keep a bounded length as varchar.
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                default:
                    // EDM kinds other than Int32, Int64, Boolean, DateTime and String throw here,
                    // such as Decimal, Double, Guid or Binary, whereas EntityFramework6.Npgsql
                    // maps them to store types.
                    throw new NotSupportedException("EDM type " + kind + " has no store type in this provider stand-in.");
            }
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }
    }
}
