// Stand-in for the EntityFramework6.Npgsql provider, written for this project: PostgreSQL SQL for exactly
// the command trees the Jaldatia.Totem code produces (scan, filter, project, limit; insert, update, delete).
// Every relational node becomes its own sub-select, which keeps the generator short; anything else is refused.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace Npgsql.EntityFrameworkStandIn
{
    internal sealed class SqlGenerator
    {
        private readonly List<ParameterSpec> parameters;
        private bool dml; // in INSERT/UPDATE/DELETE a column is named without a table alias
        private int aliases;

        private SqlGenerator(List<ParameterSpec> parameters)
        {
            this.parameters = parameters;
        }

        public static string Generate(DbCommandTree tree, List<ParameterSpec> parameters)
        {
            var g = new SqlGenerator(parameters);
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return g.Relation(query.Query);
            }

            g.dml = true;
            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                return g.Insert(insert);
            }

            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                return g.Update(update);
            }

            var delete = tree as DbDeleteCommandTree;
            if (delete != null)
            {
                return "DELETE FROM " + Table(delete.Target) + " WHERE " + g.Scalar(delete.Predicate);
            }

            throw Unsupported(tree.GetType().Name);
        }

        private string Insert(DbInsertCommandTree tree)
        {
            var sql = "INSERT INTO " + Table(tree.Target);
            var sets = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (sets.Count == 0)
            {
                sql += " DEFAULT VALUES";
            }
            else
            {
                sql += " (" + string.Join(", ", sets.Select(s => Scalar(s.Property))) + ")"
                    + " VALUES (" + string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")";
            }

            return sql + Returning(tree.Returning);
        }

        private string Update(DbUpdateCommandTree tree)
        {
            var sets = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (sets.Count == 0)
            {
                throw Unsupported("UPDATE without SET clauses");
            }

            return "UPDATE " + Table(tree.Target)
                + " SET " + string.Join(", ", sets.Select(s => Scalar(s.Property) + " = " + Scalar(s.Value)))
                + " WHERE " + Scalar(tree.Predicate)
                + Returning(tree.Returning);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? string.Empty : " RETURNING " + Columns(returning);
        }

        // A relational expression as a complete SELECT statement.
        private string Relation(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Table(e);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return "SELECT * FROM (" + Relation(limit.Argument) + ") AS " + Quote("limit_input" + ++aliases)
                        + " LIMIT " + Scalar(limit.Limit);
                default:
                    // Sorting, skip, joins, grouping, unions and other relational kinds throw
                    // NotSupportedException here, whereas EntityFramework6.Npgsql translates them.
                    throw Unsupported(e.ExpressionKind.ToString());
            }
        }

        private string From(DbExpressionBinding binding)
        {
            var source = binding.Expression.ExpressionKind == DbExpressionKind.Scan
                ? Table(binding.Expression)
                : "(" + Relation(binding.Expression) + ")";
            return source + " AS " + Quote(binding.VariableName);
        }

        private string Columns(DbExpression projection)
        {
            var row = projection as DbNewInstanceExpression;
            var rowType = row == null ? null : row.ResultType.EdmType as RowType;
            if (rowType == null)
            {
                throw Unsupported("projection " + projection.ExpressionKind);
            }

            return string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(rowType.Properties[i].Name)));
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    var property = (DbPropertyExpression)e;
                    var variable = property.Instance as DbVariableReferenceExpression;
                    if (variable == null)
                    {
                        // A property reached through anything other than a bound variable throws,
                        // such as a navigation or a nested row, which EntityFramework6.Npgsql
                        // translates.
                        throw Unsupported("property of " + property.Instance.ExpressionKind);
                    }

                    return dml ? Quote(property.Property.Name) : Quote(variable.VariableName) + "." + Quote(property.Property.Name);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Constant:
                    return Constant((DbConstantExpression)e);
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Like:
                    var like = (DbLikeExpression)e;
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern)
                        + (like.Escape.ExpressionKind == DbExpressionKind.Null ? string.Empty : " ESCAPE " + Scalar(like.Escape)) + ")";
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                default:
                    // Arithmetic, CASE, casts, IN and the other scalar kinds not listed above
                    // throw here, while EntityFramework6.Npgsql translates them.
                    throw Unsupported(e.ExpressionKind.ToString());
            }
        }

        private string Binary(DbExpression e, string op)
        {
            var binary = (DbBinaryExpression)e;
            return "(" + Scalar(binary.Left) + op + Scalar(binary.Right) + ")";
        }

        // Canonical functions only: date parts, the current time and string Contains / IndexOf.
        private string Function(DbFunctionExpression f)
        {
            var args = f.Arguments.Select(Scalar).ToList();
            if (f.Function.NamespaceName == "Edm")
            {
                switch (f.Function.Name)
                {
                    case "Year":
                    case "Month":
                    case "Day":
                    case "Hour":
                    case "Minute":
                        return "CAST(EXTRACT(" + f.Function.Name.ToUpperInvariant() + " FROM " + args[0] + ") AS int4)";
                    case "CurrentDateTime":
                        return "LOCALTIMESTAMP";
                    case "Contains":
                        return "(strpos(" + args[0] + ", " + args[1] + ") > 0)";
                    case "IndexOf": // IndexOf(target, text): 1-based, 0 when absent, as strpos(text, target)
                        return "strpos(" + args[1] + ", " + args[0] + ")";
                }
            }

            // Only the Edm functions above are translated; any other canonical or store function
            // throws, whereas EntityFramework6.Npgsql maps many more, such as string Length, Trim
            // and Substring.
            throw Unsupported("function " + f.Function.FullName);
        }

        // Small numbers and booleans go into the SQL text; any other constant becomes a parameter.
        private string Constant(DbConstantExpression c)
        {
            var value = c.Value;
            if (value is int || value is long)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }

            var name = "c" + parameters.Count;
            parameters.Add(new ParameterSpec(name, c.ResultType, value));
            return "@" + name;
        }

        private static string Table(DbExpressionBinding target)
        {
            return Table(target.Expression);
        }

        private static string Table(DbExpression scan)
        {
            var set = ((DbScanExpression)scan).Target;
            var table = Quote(set.Table ?? set.Name);
            return string.IsNullOrEmpty(set.Schema) ? table : Quote(set.Schema) + "." + table;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static NotSupportedException Unsupported(string what)
        {
            return new NotSupportedException("The Npgsql provider stand-in does not translate " + what + ".");
        }
    }
}
