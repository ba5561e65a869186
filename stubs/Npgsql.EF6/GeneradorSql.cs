// Stand-in for the EF6 provider for PostgreSQL (package EntityFramework6.Npgsql), which NuGet does not
// serve here: PostgreSQL SQL from EF6 command trees (queries, insert, update, delete).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Npgsql.EF6
{
    /// <summary>
    /// Traduce un árbol de comandos a SQL de PostgreSQL. Las tablas van sin esquema (decide el search_path
    /// de la conexión) y todo identificador entre comillas dobles.
    /// </summary>
    class GeneradorSql
    {
        // One SELECT being built. Relational nodes add clauses to their input's SELECT while the SQL order of
        // the clauses keeps the meaning of the tree; otherwise the input becomes a subquery in FROM.
        class Select
        {
            public string From, Where, GroupBy, OrderBy, Limit, Offset;
            public List<string> Columnas;
            public bool Distinct, EsJoin;
            public Simbolo Fila;
            public TypeUsage Elemento;

            public bool Desnudo => Columnas == null && !Distinct && Where == null && GroupBy == null && OrderBy == null && Limit == null && Offset == null;
        }

        // What a variable stands for: a FROM alias (columns named by path, "a.b") or the parts of a join row.
        class Simbolo
        {
            public string Alias, Prefijo = "";
            public Dictionary<string, Simbolo> Partes;

            public string Columna(string nombre) => Partes != null ? Partes[nombre].Valor() : Q(Alias) + "." + Q(Prefijo + nombre);
            public Simbolo Miembro(string nombre) => Partes != null ? Partes[nombre] : new Simbolo { Alias = Alias, Prefijo = Prefijo + nombre + "." };
            public string Valor() => Q(Alias) + "." + Q(Prefijo == "" ? "value" : Prefijo.Substring(0, Prefijo.Length - 1));
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static readonly Dictionary<string, string> Funciones = new Dictionary<string, string>
        {
            ["ToLower"] = "lower({0})", ["ToUpper"] = "upper({0})", ["Trim"] = "btrim({0})", ["LTrim"] = "ltrim({0})",
            ["RTrim"] = "rtrim({0})", ["Length"] = "char_length({0})", ["Substring"] = "substr({0}, {1}, {2})",
            ["Replace"] = "replace({0}, {1}, {2})", ["Concat"] = "({0} || {1})", ["Left"] = "left({0}, CAST({1} AS int4))",
            ["Right"] = "right({0}, CAST({1} AS int4))", ["Reverse"] = "reverse({0})", ["IndexOf"] = "strpos({1}, {0})",
            ["Contains"] = "(strpos({0}, {1}) > 0)", ["StartsWith"] = "(strpos({0}, {1}) = 1)",
            ["EndsWith"] = "(right({0}, char_length({1})) = {1})",
            ["Year"] = "CAST(date_part('year', {0}) AS int4)", ["Month"] = "CAST(date_part('month', {0}) AS int4)",
            ["Day"] = "CAST(date_part('day', {0}) AS int4)", ["Hour"] = "CAST(date_part('hour', {0}) AS int4)",
            ["Minute"] = "CAST(date_part('minute', {0}) AS int4)", ["Second"] = "CAST(floor(date_part('second', {0})) AS int4)",
            ["DayOfYear"] = "CAST(date_part('doy', {0}) AS int4)",
            ["CurrentDateTime"] = "LOCALTIMESTAMP", ["CurrentUtcDateTime"] = "(now() AT TIME ZONE 'UTC')",
            ["AddYears"] = "({0} + {1} * INTERVAL '1 year')", ["AddMonths"] = "({0} + {1} * INTERVAL '1 month')",
            ["AddDays"] = "({0} + {1} * INTERVAL '1 day')", ["AddHours"] = "({0} + {1} * INTERVAL '1 hour')",
            ["AddMinutes"] = "({0} + {1} * INTERVAL '1 minute')", ["AddSeconds"] = "({0} + {1} * INTERVAL '1 second')",
            ["DiffDays"] = "(CAST({1} AS date) - CAST({0} AS date))",
            ["DiffMonths"] = "CAST((date_part('year', {1}) - date_part('year', {0})) * 12 + date_part('month', {1}) - date_part('month', {0}) AS int4)",
            ["DiffYears"] = "CAST(date_part('year', {1}) - date_part('year', {0}) AS int4)",
            ["TruncateTime"] = "date_trunc('day', {0})", ["CreateDateTime"] = "make_timestamp({0}, {1}, {2}, {3}, {4}, {5})",
            ["Abs"] = "abs({0})", ["Floor"] = "floor({0})", ["Ceiling"] = "ceiling({0})", ["Power"] = "power({0}, {1})",
            ["BitwiseAnd"] = "({0} & {1})", ["BitwiseOr"] = "({0} | {1})", ["BitwiseXor"] = "({0} # {1})",
            ["BitwiseNot"] = "(~{0})", ["NewGuid"] = "gen_random_uuid()",
        };

        static readonly Dictionary<string, string> Agregados = new Dictionary<string, string>
        {
            ["Count"] = "count", ["BigCount"] = "count", ["Sum"] = "sum", ["Min"] = "min", ["Max"] = "max", ["Avg"] = "avg",
            ["StDev"] = "stddev_samp", ["StDevP"] = "stddev_pop", ["Var"] = "var_samp", ["VarP"] = "var_pop",
        };

        readonly NpgsqlCommand comando;
        readonly List<KeyValuePair<string, Simbolo>> ambito = new List<KeyValuePair<string, Simbolo>>();
        int alias;
        bool dml;

        public GeneradorSql(NpgsqlCommand comando)
        {
            this.comando = comando;
        }

        public string Generar(DbCommandTree arbol)
        {
            switch (arbol)
            {
                case DbQueryCommandTree consulta:
                    foreach (var p in consulta.Parameters)
                        comando.Parameters.Add(new NpgsqlParameter(p.Key, NpgsqlServicios.TipoDb(p.Value)));
                    return Texto(Relacion(consulta.Query));
                case DbInsertCommandTree insert:
                    {
                        var tabla = Objetivo(insert.Target);
                        var sql = "INSERT INTO " + tabla;
                        if (insert.SetClauses.Count == 0)
                            sql += " DEFAULT VALUES";
                        else
                            sql += " (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(c => Q(((DbPropertyExpression)c.Property).Property.Name)))
                                + ") VALUES (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(c => S(c.Value))) + ")";
                        return sql + Retorno(insert.Returning);
                    }
                case DbUpdateCommandTree update:
                    {
                        var tabla = Objetivo(update.Target);
                        var asignaciones = update.SetClauses.Cast<DbSetClause>().Select(c => Q(((DbPropertyExpression)c.Property).Property.Name) + " = " + S(c.Value)).ToList();
                        if (asignaciones.Count == 0)
                        {
                            var clave = ((EntityType)update.Target.VariableType.EdmType).KeyMembers[0].Name;
                            asignaciones.Add(Q(clave) + " = " + Buscar(update.Target.VariableName).Columna(clave));
                        }
                        return "UPDATE " + tabla + " SET " + string.Join(", ", asignaciones) + " WHERE " + S(update.Predicate) + Retorno(update.Returning);
                    }
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + Objetivo(delete.Target) + " WHERE " + S(delete.Predicate);
                default:
                    throw new NotSupportedException(arbol.GetType().Name);
            }
        }

        // DML: the target table with an alias bound to the target variable; constants go as parameters.
        string Objetivo(DbExpressionBinding objetivo)
        {
            dml = true;
            var a = NuevoAlias();
            Entrar(objetivo.VariableName, new Simbolo { Alias = a });
            return Tabla(((DbScanExpression)objetivo.Expression).Target) + " AS " + Q(a);
        }

        string Retorno(DbExpression retorno) => retorno == null ? "" : " RETURNING " + string.Join(", ", Columnas(retorno));

        /// <summary>
        /// The entity set's schema is dropped and only the table name (or the set name when there
        /// is no table) is quoted, unlike the EntityFramework6.Npgsql provider, which writes a
        /// schema-qualified name.
        /// </summary>
        static string Tabla(EntitySetBase conjunto) => Q(conjunto.Table ?? conjunto.Name);

        static string Q(string nombre) => "\"" + nombre.Replace("\"", "\"\"") + "\"";

        string NuevoAlias() => "t" + ++alias;

        static TypeUsage Elemento(DbExpression e) => ((CollectionType)e.ResultType.EdmType).TypeUsage;

        Simbolo Buscar(string variable)
        {
            for (var i = ambito.Count - 1; i >= 0; i--)
                if (ambito[i].Key == variable)
                    return ambito[i].Value;
            throw new InvalidOperationException("Variable " + variable);
        }

        void Entrar(string variable, Simbolo simbolo) => ambito.Add(new KeyValuePair<string, Simbolo>(variable, simbolo));

        void Salir(int cuantas = 1) => ambito.RemoveRange(ambito.Count - cuantas, cuantas);

        // Input of a node with a binding: the input's SELECT (as a subquery when 'envolver' says the node's clause
        // cannot join it), with the variable bound to its row. The caller calls Salir().
        Select Entrada(DbExpressionBinding entrada, Func<Select, bool> envolver)
        {
            var s = Relacion(entrada.Expression);
            if (envolver(s))
                s = Envolver(s);
            Entrar(entrada.VariableName, s.Fila);
            return s;
        }

        Select Envolver(Select s)
        {
            var a = NuevoAlias();
            return new Select { From = "(" + Texto(s) + ") AS " + Q(a), Fila = new Simbolo { Alias = a }, Elemento = s.Elemento };
        }

        // A join operand: inline when it is only a FROM, else a subquery.
        Select Operando(DbExpressionBinding entrada)
        {
            var s = Relacion(entrada.Expression);
            if (!s.Desnudo)
                s = Envolver(s);
            else if (s.EsJoin)
                s.From = "(" + s.From + ")";
            Entrar(entrada.VariableName, s.Fila);
            return s;
        }

        string Texto(Select s)
        {
            var columnas = s.Columnas;
            if (columnas == null)
                Aplanar(s.Fila, s.Elemento, null, columnas = new List<string>());
            var sql = new StringBuilder("SELECT ");
            if (s.Distinct)
                sql.Append("DISTINCT ");
            sql.Append(string.Join(", ", columnas));
            if (s.From != null)
                sql.Append(" FROM ").Append(s.From);
            if (s.Where != null)
                sql.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null)
                sql.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null)
                sql.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Limit != null)
                sql.Append(" LIMIT ").Append(s.Limit);
            if (s.Offset != null)
                sql.Append(" OFFSET ").Append(s.Offset);
            return sql.ToString();
        }

        static string Ruta(string prefijo, string nombre) => prefijo == null ? nombre : prefijo + "." + nombre;

        // Select list of a projection: nested rows become columns named by path.
        List<string> Columnas(DbExpression e)
        {
            var columnas = new List<string>();
            Plano(e, null, columnas);
            return columnas;
        }

        void Plano(DbExpression e, string nombre, List<string> columnas)
        {
            if (e is DbNewInstanceExpression n && n.ResultType.EdmType is RowType fila)
                for (var i = 0; i < n.Arguments.Count; i++)
                    Plano(n.Arguments[i], Ruta(nombre, fila.Properties[i].Name), columnas);
            else if (e.ResultType.EdmType is StructuralType)
                Aplanar(Simb(e), e.ResultType, nombre, columnas);
            else
                columnas.Add(S(e) + " AS " + Q(nombre ?? "value"));
        }

        void Aplanar(Simbolo simbolo, TypeUsage tipo, string nombre, List<string> columnas)
        {
            if (tipo.EdmType is StructuralType estructura)
            {
                foreach (var p in estructura.Members.OfType<EdmProperty>())
                    if (p.TypeUsage.EdmType is StructuralType)
                        Aplanar(simbolo.Miembro(p.Name), p.TypeUsage, Ruta(nombre, p.Name), columnas);
                    else
                        columnas.Add(simbolo.Columna(p.Name) + " AS " + Q(Ruta(nombre, p.Name)));
            }
            else
                columnas.Add(simbolo.Valor() + " AS " + Q(nombre ?? "value"));
        }

        Simbolo Simb(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v: return Buscar(v.VariableName);
                case DbPropertyExpression p: return Simb(p.Instance).Miembro(p.Property.Name);
                default: throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }

        Select Relacion(DbExpression e)
        {
            Select s;
            switch (e)
            {
                case DbScanExpression scan:
                    {
                        var a = NuevoAlias();
                        return new Select { From = Tabla(scan.Target) + " AS " + Q(a), Fila = new Simbolo { Alias = a }, Elemento = Elemento(e) };
                    }
                case DbFilterExpression filtro:
                    s = Entrada(filtro.Input, x => x.Columnas != null || x.Distinct || x.Limit != null || x.Offset != null);
                    s.Where = s.Where == null ? S(filtro.Predicate) : s.Where + " AND " + S(filtro.Predicate);
                    Salir();
                    return s;
                case DbProjectExpression proyeccion:
                    s = Entrada(proyeccion.Input, x => x.Columnas != null || x.Distinct);
                    s.Columnas = Columnas(proyeccion.Projection);
                    s.Elemento = Elemento(e);
                    Salir();
                    return s;
                case DbSortExpression orden:
                    s = Entrada(orden.Input, x => x.Columnas != null || x.Distinct || x.Limit != null || x.Offset != null);
                    s.OrderBy = Orden(orden.SortOrder);
                    Salir();
                    return s;
                case DbSkipExpression salto:
                    s = Entrada(salto.Input, x => x.Columnas != null || x.Distinct || x.Limit != null || x.Offset != null);
                    s.OrderBy = Orden(salto.SortOrder);
                    s.Offset = S(salto.Count);
                    Salir();
                    return s;
                case DbLimitExpression limite:
                    if (limite.WithTies)
                        throw new NotSupportedException("Limit WithTies");
                    s = Relacion(limite.Argument);
                    if (s.Limit != null)
                        s = Envolver(s);
                    s.Limit = S(limite.Limit);
                    return s;
                case DbDistinctExpression distinto:
                    s = Relacion(distinto.Argument);
                    if (s.Limit != null || s.Offset != null || s.OrderBy != null)
                        s = Envolver(s);
                    s.Distinct = true;
                    return s;
                case DbGroupByExpression grupo:
                    {
                        s = Relacion(grupo.Input.Expression);
                        if (s.Columnas != null || s.Distinct || s.Limit != null || s.Offset != null)
                            s = Envolver(s);
                        s.OrderBy = null;
                        // Keys refer to the input variable, aggregate arguments to the group variable: the same row here.
                        Entrar(grupo.Input.VariableName, s.Fila);
                        Entrar(grupo.Input.GroupVariableName, s.Fila);
                        var nombres = ((RowType)Elemento(e).EdmType).Properties;
                        var claves = grupo.Keys.Select(Clave).ToList();
                        s.Columnas = claves.Select((c, i) => c + " AS " + Q(nombres[i].Name))
                            .Concat(grupo.Aggregates.Select((a, i) => Agregado(a) + " AS " + Q(nombres[claves.Count + i].Name))).ToList();
                        if (claves.Count > 0)
                            s.GroupBy = string.Join(", ", claves);
                        s.Elemento = Elemento(e);
                        Salir(2);
                        return s;
                    }
                case DbJoinExpression join:
                    {
                        var izquierda = Operando(join.Left);
                        var derecha = Operando(join.Right);
                        var tipo = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                        s = new Select { From = izquierda.From + tipo + derecha.From + " ON " + S(join.JoinCondition), EsJoin = true, Elemento = Elemento(e) };
                        s.Fila = new Simbolo { Partes = new Dictionary<string, Simbolo> { [join.Left.VariableName] = izquierda.Fila, [join.Right.VariableName] = derecha.Fila } };
                        Salir(2);
                        return s;
                    }
                case DbCrossJoinExpression cruce:
                    {
                        var operandos = cruce.Inputs.Select(Operando).ToList();
                        s = new Select { From = string.Join(" CROSS JOIN ", operandos.Select(o => o.From)), EsJoin = true, Elemento = Elemento(e) };
                        s.Fila = new Simbolo { Partes = cruce.Inputs.Select((x, i) => new { x.VariableName, operandos[i].Fila }).ToDictionary(x => x.VariableName, x => x.Fila) };
                        Salir(operandos.Count);
                        return s;
                    }
                case DbApplyExpression apply:
                    {
                        // CROSS/OUTER APPLY: a LATERAL subquery that may refer to the left operand.
                        var izquierda = Operando(apply.Input);
                        var derecha = Relacion(apply.Apply.Expression);
                        var a = NuevoAlias();
                        var externo = e.ExpressionKind == DbExpressionKind.OuterApply;
                        s = new Select
                        {
                            From = izquierda.From + (externo ? " LEFT JOIN LATERAL (" : " CROSS JOIN LATERAL (") + Texto(derecha) + ") AS " + Q(a) + (externo ? " ON TRUE" : ""),
                            EsJoin = true,
                            Elemento = Elemento(e),
                        };
                        s.Fila = new Simbolo { Partes = new Dictionary<string, Simbolo> { [apply.Input.VariableName] = izquierda.Fila, [apply.Apply.VariableName] = new Simbolo { Alias = a } } };
                        Salir();
                        return s;
                    }
                case DbUnionAllExpression _:
                case DbIntersectExpression _:
                case DbExceptExpression _:
                    {
                        var binaria = (DbBinaryExpression)e;
                        var operador = e is DbUnionAllExpression ? " UNION ALL " : e is DbIntersectExpression ? " INTERSECT " : " EXCEPT ";
                        var a = NuevoAlias();
                        return new Select
                        {
                            From = "((" + Texto(Relacion(binaria.Left)) + ")" + operador + "(" + Texto(Relacion(binaria.Right)) + ")) AS " + Q(a),
                            Fila = new Simbolo { Alias = a },
                            Elemento = Elemento(e),
                        };
                    }
                case DbNewInstanceExpression coleccion when coleccion.ResultType.EdmType is CollectionType && coleccion.Arguments.Count > 0:
                    {
                        // Collection constructor, e.g. the one-row table {1} under a left join.
                        var a = NuevoAlias();
                        var filas = coleccion.Arguments.Select(x => "SELECT " + string.Join(", ", Columnas(x)));
                        return new Select { From = "(" + string.Join(" UNION ALL ", filas) + ") AS " + Q(a), Fila = new Simbolo { Alias = a }, Elemento = Elemento(e) };
                    }
                default:
                    throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }

        string Orden(IList<DbSortClause> claves) => string.Join(", ", claves.Select(c => Clave(c.Expression) + (c.Ascending ? " ASC" : " DESC")));

        // A constant in GROUP BY / ORDER BY would be read as a column position: give it a cast.
        string Clave(DbExpression e) => e is DbConstantExpression ? "CAST(" + S(e) + " AS " + NpgsqlServicios.TipoAlmacen(e.ResultType) + ")" : S(e);

        string Agregado(DbAggregate agregado)
        {
            if (!(agregado is DbFunctionAggregate funcion) || !Agregados.TryGetValue(funcion.Function.Name, out var nombre))
                throw new NotSupportedException(agregado.GetType().Name);
            // The cast gives the reader the CLR type EF expects (count and sum(int4) are bigint here).
            return "CAST(" + nombre + "(" + (funcion.Distinct ? "DISTINCT " : "") + string.Join(", ", funcion.Arguments.Select(S)) + ") AS "
                + NpgsqlServicios.TipoAlmacen(funcion.ResultType) + ")";
        }

        string S(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c: return Constante(c);
                case DbNullExpression _: return "CAST(NULL AS " + NpgsqlServicios.TipoAlmacen(e.ResultType) + ")";
                case DbParameterReferenceExpression p: return "@" + p.ParameterName;
                case DbPropertyExpression p:
                    if (p.Instance is DbNewInstanceExpression n)
                        return S(n.Arguments[((RowType)n.ResultType.EdmType).Properties.IndexOf((EdmProperty)p.Property)]);
                    return Simb(p.Instance).Columna(p.Property.Name);
                case DbVariableReferenceExpression v: return Buscar(v.VariableName).Valor();
                case DbComparisonExpression c:
                    var comparador = e.ExpressionKind == DbExpressionKind.Equals ? " = " : e.ExpressionKind == DbExpressionKind.NotEquals ? " <> "
                        : e.ExpressionKind == DbExpressionKind.LessThan ? " < " : e.ExpressionKind == DbExpressionKind.LessThanOrEquals ? " <= "
                        : e.ExpressionKind == DbExpressionKind.GreaterThan ? " > " : " >= ";
                    return "(" + S(c.Left) + comparador + S(c.Right) + ")";
                case DbAndExpression y: return "(" + S(y.Left) + " AND " + S(y.Right) + ")";
                case DbOrExpression o: return "(" + S(o.Left) + " OR " + S(o.Right) + ")";
                case DbNotExpression no:
                    return no.Argument is DbIsEmptyExpression hay ? "EXISTS (" + Texto(Relacion(hay.Argument)) + ")" : "(NOT " + S(no.Argument) + ")";
                case DbIsNullExpression nulo: return "(" + S(nulo.Argument) + " IS NULL)";
                case DbArithmeticExpression a:
                    if (e.ExpressionKind == DbExpressionKind.UnaryMinus)
                        return "(-" + S(a.Arguments[0]) + ")";
                    var operador = e.ExpressionKind == DbExpressionKind.Plus ? " + " : e.ExpressionKind == DbExpressionKind.Minus ? " - "
                        : e.ExpressionKind == DbExpressionKind.Multiply ? " * " : e.ExpressionKind == DbExpressionKind.Divide ? " / " : " % ";
                    return "(" + S(a.Arguments[0]) + operador + S(a.Arguments[1]) + ")";
                case DbCaseExpression caso:
                    var sql = new StringBuilder("CASE");
                    for (var i = 0; i < caso.When.Count; i++)
                        sql.Append(" WHEN ").Append(S(caso.When[i])).Append(" THEN ").Append(S(caso.Then[i]));
                    return sql.Append(" ELSE ").Append(S(caso.Else)).Append(" END").ToString();
                case DbCastExpression cast:
                    var destino = NpgsqlServicios.TipoAlmacen(e.ResultType);
                    var origen = ((PrimitiveType)cast.Argument.ResultType.EdmType).PrimitiveTypeKind;
                    // .NET truncates a fractional number cast to an integer; PostgreSQL rounds.
                    var truncar = destino.StartsWith("int") && (origen == PrimitiveTypeKind.Decimal || origen == PrimitiveTypeKind.Double || origen == PrimitiveTypeKind.Single);
                    return "CAST(" + (truncar ? "trunc(" + S(cast.Argument) + ")" : S(cast.Argument)) + " AS " + destino + ")";
                case DbLikeExpression like:
                    return "(" + S(like.Argument) + " LIKE " + S(like.Pattern) + (like.Escape is DbNullExpression ? "" : " ESCAPE " + S(like.Escape)) + ")";
                case DbInExpression en:
                    return en.List.Count == 0 ? "FALSE" : "(" + S(en.Item) + " IN (" + string.Join(", ", en.List.Select(S)) + "))";
                case DbIsEmptyExpression vacio: return "(NOT EXISTS (" + Texto(Relacion(vacio.Argument)) + "))";
                case DbElementExpression elemento: return "(" + Texto(Relacion(elemento.Argument)) + ")";
                case DbFunctionExpression f: return Funcion(f);
                default: throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }

        string Funcion(DbFunctionExpression f)
        {
            var argumentos = f.Arguments.Select(S).ToArray<object>();
            var nombre = f.Function.Name;
            if (f.Function.NamespaceName != "Edm")
                return Q(nombre) + "(" + string.Join(", ", argumentos) + ")";
            if (nombre == "Round" || nombre == "Truncate")
            {
                // round/trunc with digits exist only for numeric.
                var funcion = nombre == "Round" ? "round(" : "trunc(";
                return argumentos.Length == 1 ? funcion + argumentos[0] + ")"
                    : "CAST(" + funcion + "CAST(" + argumentos[0] + " AS numeric), " + argumentos[1] + ") AS " + NpgsqlServicios.TipoAlmacen(f.ResultType) + ")";
            }
            if (!Funciones.TryGetValue(nombre, out var formato))
                throw new NotSupportedException("Edm." + nombre);
            return string.Format(formato, argumentos);
        }

        string Constante(DbConstantExpression c)
        {
            if (dml)
            {
                var nombre = "p" + comando.Parameters.Count;
                comando.Parameters.Add(new NpgsqlParameter(nombre, NpgsqlServicios.TipoDb(c.ResultType)) { Value = c.Value });
                return "@" + nombre;
            }
            var valor = c.Value;
            var tipo = NpgsqlServicios.TipoAlmacen(c.ResultType);
            switch (valor)
            {
                case bool b: return b ? "TRUE" : "FALSE";
                case int i: return i.ToString(Inv);
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "CAST('" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + "' AS " + tipo + ")";
                case DateTimeOffset d: return "CAST('" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", Inv) + "' AS " + tipo + ")";
                case byte[] bytes: return "CAST('\\x" + string.Concat(bytes.Select(x => x.ToString("x2"))) + "' AS bytea)";
                case double d: return "CAST('" + d.ToString("R", Inv) + "' AS " + tipo + ")";
                case float f: return "CAST('" + f.ToString("R", Inv) + "' AS " + tipo + ")";
                case IFormattable numero: return "CAST('" + numero.ToString(null, Inv) + "' AS " + tipo + ")";
                default: throw new NotSupportedException("Constant " + valor.GetType().Name);
            }
        }
    }
}
