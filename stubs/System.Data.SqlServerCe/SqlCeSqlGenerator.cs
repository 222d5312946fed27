/*
 * Part of the SQL Server Compact stand-in's Entity Framework provider: writes the SQLite SQL for EF's command
 * trees. Each relational node becomes a SELECT over its input as a subquery aliased by the node's variable; a
 * row (or entity) nested in a row becomes columns named "outer.inner", so that [var].[outer.inner] reads a
 * nested property. Constants become parameters (c__0, c__1, ...). It covers the nodes of the agent's queries
 * (scan, filter, project, sort, limit, left outer join, group by with aggregates; equality, IS NULL, CASE) and
 * of an insert without server-generated values; any other node is NotSupportedException.
 */
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Text;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Writes SQL for SQLite, not SQL CE text, and handles fewer command trees. Queries and inserts
	/// without a Returning clause are translated; an insert with Returning, an update, a delete or
	/// a function call throws NotSupportedException.
	/// </summary>
	internal sealed class SqlCeSqlGenerator
	{
		private readonly List<SqlCeParameter> m_Parameters = new List<SqlCeParameter>();

		private SqlCeSqlGenerator()
		{
		}

		internal static string Generate(DbCommandTree commandTree, out List<SqlCeParameter> parameters)
		{
			SqlCeSqlGenerator generator = new SqlCeSqlGenerator();
			parameters = generator.m_Parameters;

			DbQueryCommandTree query = commandTree as DbQueryCommandTree;
			if (query != null)
			{
				return generator.Relational(query.Query);
			}
			DbInsertCommandTree insert = commandTree as DbInsertCommandTree;
			if (insert != null && insert.Returning == null)
			{
				return generator.Insert(insert);
			}
			throw new NotSupportedException("The SQL Server Compact stand-in does not run " + commandTree.GetType().Name + ".");
		}

		private string Insert(DbInsertCommandTree insert)
		{
			List<string> columns = new List<string>();
			List<string> values = new List<string>();
			foreach (DbSetClause clause in insert.SetClauses)
			{
				columns.Add(Quote(((DbPropertyExpression) clause.Property).Property.Name));
				values.Add(Scalar(clause.Value));
			}
			return "INSERT INTO " + Quote(((DbScanExpression) insert.Target.Expression).Target.Name) +
				" (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
		}

		// A SELECT whose columns are the (flattened) properties of the expression's element type
		private string Relational(DbExpression expression)
		{
			switch (expression.ExpressionKind)
			{
				case DbExpressionKind.Scan:
					return "SELECT * FROM " + Quote(((DbScanExpression) expression).Target.Name);

				case DbExpressionKind.Filter:
					DbFilterExpression filter = (DbFilterExpression) expression;
					return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);

				case DbExpressionKind.Project:
					DbProjectExpression project = (DbProjectExpression) expression;
					List<string> projection = new List<string>();
					Select(project.Projection, string.Empty, projection);
					return "SELECT " + string.Join(", ", projection) + " FROM " + From(project.Input);

				case DbExpressionKind.Sort:
					DbSortExpression sort = (DbSortExpression) expression;
					List<string> keys = new List<string>();
					foreach (DbSortClause clause in sort.SortOrder)
					{
						keys.Add(Scalar(clause.Expression) + (clause.Ascending ? " ASC" : " DESC"));
					}
					return "SELECT * FROM " + From(sort.Input) + " ORDER BY " + string.Join(", ", keys);

				case DbExpressionKind.Limit:
					DbLimitExpression limit = (DbLimitExpression) expression;
					return "SELECT * FROM (" + Relational(limit.Argument) + ") LIMIT " + Scalar(limit.Limit);

				case DbExpressionKind.LeftOuterJoin:
					DbJoinExpression join = (DbJoinExpression) expression;
					List<string> joined = new List<string>();
					Select(join.Left.Variable, join.Left.VariableName, joined);
					Select(join.Right.Variable, join.Right.VariableName, joined);
					return "SELECT " + string.Join(", ", joined) + " FROM " + From(join.Left) + " LEFT OUTER JOIN " +
						From(join.Right) + " ON " + Scalar(join.JoinCondition);

				case DbExpressionKind.GroupBy:
					return GroupBy((DbGroupByExpression) expression);

				default:
					throw new NotSupportedException("The SQL Server Compact stand-in does not translate " + expression.ExpressionKind + ".");
			}
		}

		private string GroupBy(DbGroupByExpression groupBy)
		{
			// The row of a group: the keys, then the aggregates, in the order of its properties
			ReadOnlyMetadataCollection<EdmProperty> properties = ((RowType) ElementType(groupBy.ResultType).EdmType).Properties;
			List<string> columns = new List<string>();
			List<string> keys = new List<string>();
			foreach (DbExpression key in groupBy.Keys)
			{
				keys.Add(Scalar(key));
				// properties[columns.Count] pairs the n-th output column with the n-th property of
				// the group row. For example, keys K1 and K2 and one aggregate A take properties
				// 0, 1 and 2.
				columns.Add(keys[keys.Count - 1] + " AS " + Quote(properties[columns.Count].Name));
			}
			foreach (DbAggregate aggregate in groupBy.Aggregates)
			{
				DbFunctionAggregate function = (DbFunctionAggregate) aggregate;
				columns.Add(function.Function.Name.ToUpperInvariant() + "(" + (function.Distinct ? "DISTINCT " : string.Empty) +
					Scalar(function.Arguments[0]) + ") AS " + Quote(properties[columns.Count].Name));
			}
			return "SELECT " + string.Join(", ", columns) + " FROM " + Subquery(groupBy.Input.Expression, groupBy.Input.VariableName) +
				(keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : string.Empty);
		}

		private string From(DbExpressionBinding binding)
		{
			return Subquery(binding.Expression, binding.VariableName);
		}

		private string Subquery(DbExpression expression, string variableName)
		{
			if (expression.ExpressionKind == DbExpressionKind.Scan)
			{
				return Quote(((DbScanExpression) expression).Target.Name) + " AS " + Quote(variableName);
			}
			return "(" + Relational(expression) + ") AS " + Quote(variableName);
		}

		// The columns of a projected value: a row built here gives each of its members, a row or entity that
		// is referenced gives each of its (flattened) columns, a scalar gives itself
		private void Select(DbExpression expression, string name, List<string> columns)
		{
			RowType rowType = expression.ResultType.EdmType as RowType;
			if (expression.ExpressionKind == DbExpressionKind.NewInstance && rowType != null)
			{
				DbNewInstanceExpression row = (DbNewInstanceExpression) expression;
				for (int i = 0; i < row.Arguments.Count; i++)
				{
					// For example, the row {A = x.Name, B = {C = x.Id}} gives [x].[Name] AS [A]
					// and [x].[Id] AS [B.C].
					Select(row.Arguments[i], Path(name, rowType.Properties[i].Name), columns);
				}
			}
			else if (expression.ResultType.EdmType is StructuralType)
			{
				foreach (string column in Columns(expression.ResultType, string.Empty))
				{
					// For example, an entity variable e with properties Id and Name, selected
					// under the name R, gives [e].[Id] AS [R.Id] and [e].[Name] AS [R.Name].
					columns.Add(Column(expression, column) + " AS " + Quote(Path(name, column)));
				}
			}
			else
			{
				columns.Add(Scalar(expression) + " AS " + Quote(name.Length > 0 ? name : "X"));
			}
		}

		private static IEnumerable<string> Columns(TypeUsage type, string prefix)
		{
			StructuralType structuralType = type.EdmType as StructuralType;
			if (structuralType == null)
			{
				yield return prefix;
				yield break;
			}
			foreach (EdmMember member in structuralType.Members)
			{
				if (member is EdmProperty)
				{
					foreach (string column in Columns(member.TypeUsage, Path(prefix, member.Name)))
					{
						yield return column;
					}
				}
			}
		}

		// [variable].[path]: a property (of a property ...) of a variable, with the column below it if any
		private static string Column(DbExpression expression, string column)
		{
			string path = column;
			while (expression.ExpressionKind == DbExpressionKind.Property)
			{
				DbPropertyExpression property = (DbPropertyExpression) expression;
				path = Path(property.Property.Name, path);
				expression = property.Instance;
			}
			if (expression.ExpressionKind != DbExpressionKind.VariableReference)
			{
				throw new NotSupportedException("The SQL Server Compact stand-in does not translate a property of " + expression.ExpressionKind + ".");
			}
			// A scalar with an empty path is read as column X, the name Select gives an unnamed
			// scalar.
			return Quote(((DbVariableReferenceExpression) expression).VariableName) + "." + Quote(path.Length > 0 ? path : "X");
		}

		private string Scalar(DbExpression expression)
		{
			switch (expression.ExpressionKind)
			{
				case DbExpressionKind.Property:
					return Column(expression, string.Empty);

				case DbExpressionKind.Constant:
					SqlCeParameter parameter = new SqlCeParameter();
					// Constants are numbered in the order Scalar meets them. Each Generate call
					// starts a new list, so the names are unique within one tree.
					parameter.ParameterName = "c__" + m_Parameters.Count;
					parameter.Value = ((DbConstantExpression) expression).Value;
					m_Parameters.Add(parameter);
					return "@" + parameter.ParameterName;

				case DbExpressionKind.Null:
					return "NULL";

				case DbExpressionKind.Equals:
					DbBinaryExpression equals = (DbBinaryExpression) expression;
					return "(" + Scalar(equals.Left) + " = " + Scalar(equals.Right) + ")";

				case DbExpressionKind.IsNull:
					return "(" + Scalar(((DbIsNullExpression) expression).Argument) + " IS NULL)";

				case DbExpressionKind.Case:
					DbCaseExpression caseExpression = (DbCaseExpression) expression;
					StringBuilder sql = new StringBuilder("(CASE");
					for (int i = 0; i < caseExpression.When.Count; i++)
					{
						sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
					}
					return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END)").ToString();

				default:
					throw new NotSupportedException("The SQL Server Compact stand-in does not translate " + expression.ExpressionKind + ".");
			}
		}

		private static TypeUsage ElementType(TypeUsage collectionType)
		{
			return ((CollectionType) collectionType.EdmType).TypeUsage;
		}

		private static string Path(string prefix, string name)
		{
			// Path("", "Id") is "Id", Path("R", "") is "R", and Path("R", "Id") is "R.Id".
			return prefix.Length == 0 ? name : name.Length == 0 ? prefix : prefix + "." + name;
		}

		private static string Quote(string name)
		{
			return "[" + name + "]";
		}
	}
}
