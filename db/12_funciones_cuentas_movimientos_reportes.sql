-- Stored functions of accounts, movements and their reports.
-- Conventions of the data (see the service code):
--   movimientos.tipo 0 is an income (ingreso, +) and 1 an expense (egreso, -); the lines of a
--   movement (movimientos_detalle) carry the building (idConsorcio), its period (idPeriodo,
--   "yyyy-MM"), the account (idSubrubro = cuentas.CD_LIQUIDA_SUBRUBRO), supplier and unit; the
--   values of a movement (caja_movim_valores) carry the box (ID_CAJA), the value kind (CD_VALOR:
--   EF cash, CH/CP cheques, BD bank) and the bank account (CD_BANCO_CUENTA).
--   Voiding a movement flags it (and its lines) anulado and writes a counter movement of the
--   opposite tipo (tipoDoc negated, or recorded in anulaciones.idContra). Balances and totals
--   count neither (movimiento_anulado, db/10), so they are the same before and after a void.
--   A cuentas row of idConsorcio -1 is an account shared by every building; a building's own row
--   of the same CD_LIQUIDA_SUBRUBRO replaces it.

-- For a counter movement, the movement it voids (-1 when not recorded); null otherwise.
CREATE OR REPLACE FUNCTION movimiento_que_anula(m movimientos)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT a."idAnulado" FROM anulaciones a WHERE a."idContra" = m.id ORDER BY a.id LIMIT 1),
                    CASE WHEN m."tipoDoc" < 0 THEN -1 END);
$$;

-- An account for a building: its own row, else the shared one.
CREATE OR REPLACE FUNCTION cuenta_consorcio(subrubro integer, consorcio integer)
RETURNS cuentas LANGUAGE sql STABLE AS $$
    SELECT c.* FROM cuentas c
    WHERE c."CD_LIQUIDA_SUBRUBRO" = $1 AND c."idConsorcio" IN ($2, -1)
    ORDER BY c."idConsorcio" = -1 LIMIT 1;
$$;

-- Name of an account for a building (cuenta_consorcio).
CREATE OR REPLACE FUNCTION nombre_cuenta(subrubro integer, consorcio integer)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT (cuenta_consorcio($1, $2))."DS_LIQUIDA_SUBRUBRO";
$$;

-- Where a value is held: the bank account of a bank value, the box of cash, else the value itself.
CREATE OR REPLACE FUNCTION nombre_cuenta_valor(v caja_movim_valores)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT COALESCE(CASE v."CD_VALOR"
                        WHEN 'BD' THEN (SELECT b."DS_BANCO_CUENTA_NOMBRE" FROM bancos_cuentas b WHERE b."CD_BANCO_CUENTA" = v."CD_BANCO_CUENTA")
                        WHEN 'EF' THEN (SELECT c."DS_CAJA" FROM cajas c WHERE c."ID_CAJA" = v."ID_CAJA")
                    END, v."ID_VALOR");
$$;

-- Transfers between accounts: each exit movement (tipoDoc 201) with the entry (tipoDoc 200) the
-- same user saved right after it. codigo filters by value kind (CD_VALOR) and cuenta by bank account
-- on either side; empty codigo or cuenta <= 0 do not filter.
CREATE OR REPLACE FUNCTION movs_entre_cuentas(desde timestamp, hasta timestamp, anulados boolean, codigo text, cuenta integer)
RETURNS TABLE ("Id" integer, "Fecha" timestamp, "CuentaOrigen" text, "CuentaDestino" text, "Importe" numeric, "Anulado" boolean)
LANGUAGE sql STABLE AS $$
    SELECT s.id, s.fecha,
           (SELECT string_agg(DISTINCT nombre_cuenta_valor(v), ', ') FROM caja_movim_valores v WHERE v."ID_MOVIM" = s.id),
           (SELECT string_agg(DISTINCT nombre_cuenta_valor(v), ', ') FROM caja_movim_valores v WHERE v."ID_MOVIM" = e.id),
           s.total, s.anulado
    FROM movimientos s
    LEFT JOIN LATERAL (SELECT x.id FROM movimientos x
                       WHERE x."tipoDoc" = 200 AND x.id > s.id AND x."idUsuario" = s."idUsuario"
                       ORDER BY x.id LIMIT 1) e ON true
    WHERE s."tipoDoc" = 201
      AND s.fecha >= $1 AND s.fecha < $2::date + 1
      AND ($3 OR NOT s.anulado)
      AND (COALESCE($4, '') = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" IN (s.id, e.id) AND v."CD_VALOR" = $4))
      AND ($5 <= 0 OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" IN (s.id, e.id) AND v."CD_BANCO_CUENTA" = $5))
    ORDER BY s.fecha, s.id;
$$;

-- Lines of the building's movements between two instants: tipo is the movement type (0 income,
-- 1 expense: Reportes.PanelControlGastos), negative for both; empty unidad and subrubro < 0 do not
-- filter. Anulado marks voided lines and counter movements.
CREATE OR REPLACE FUNCTION movimientos_varios(tipo integer, consorcio integer, unidad text, subrubro integer, desde timestamptz, hasta timestamptz)
RETURNS TABLE ("IdMovimiento" integer, "Linea" integer, "Fecha" timestamp, "Periodo" text, "Descripcion" text, "Importe" numeric,
               "AplicacionPago" integer, "IdCbteDetalle" integer, "LineaDetalle" integer, "IdConcepto" integer, "IdConsorcio" integer,
               "IdUnidad" text, "IdProveedor" integer, "IdRecibo" integer, "IdSubrubro" integer, "IdValor" integer, "Anulado" boolean)
LANGUAGE sql STABLE AS $$
    SELECT md."idMovimiento", md."nroLinea", m.fecha, md."idPeriodo", COALESCE(md.descripcion, m.descripcion), md.importe,
           md."aplicacionPago", md."idCbteDetalle", md."noLineaDetalle", md."idConcepto", md."idConsorcio",
           md."idUnidad", md."idProveedor", md."idRecibo", md."idSubrubro", md."idValor",
           COALESCE(md.anulado, false) OR movimiento_anulado(m)
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    WHERE ($1 < 0 OR m.tipo = $1) AND md."idConsorcio" = $2
      AND (COALESCE($3, '') = '' OR md."idUnidad" = $3) AND ($4 < 0 OR md."idSubrubro" = $4)
      AND m.fecha >= $5 AND m.fecha <= $6
    ORDER BY m.fecha, md."idMovimiento", md."nroLinea";
$$;

-- Values of the given movements (ids separated by commas) with their bank and bank account names.
CREATE OR REPLACE FUNCTION caja_movim_valores_banco_y_cuenta(movs text)
RETURNS TABLE ("ID_MOVIM" integer, "ID_VALOR" text, "VL_IMPORTE" numeric, "NombreBanco" text, "NombreCuenta" text)
LANGUAGE sql STABLE AS $$
    SELECT v."ID_MOVIM", v."ID_VALOR", v."VL_IMPORTE", b."DS_BANCO_NOMBRE", bc."DS_BANCO_CUENTA_NOMBRE"
    FROM caja_movim_valores v
    LEFT JOIN bancos b ON b."CD_BANCO" = v."CD_BANCO"
    LEFT JOIN bancos_cuentas bc ON bc."CD_BANCO_CUENTA" = v."CD_BANCO_CUENTA"
    WHERE v."ID_MOVIM" IN (SELECT trim(x)::integer FROM unnest(string_to_array($1, ',')) x WHERE trim(x) <> '')
    ORDER BY v."ID_MOVIM", v.id;
$$;

-- The accounts a building can use: its own and the shared ones it does not replace, by name.
-- cdTipoCuenta lists the account types (cuentas_tipo ids, e.g. "4,1"); '' or '-1' is every type.
CREATE OR REPLACE FUNCTION ComboCuentas(idConsorcio integer, cdTipoCuenta text)
RETURNS SETOF cuentas LANGUAGE sql STABLE AS $$
    SELECT * FROM (SELECT DISTINCT ON (c."CD_LIQUIDA_SUBRUBRO") c.* FROM cuentas c
                   WHERE c."idConsorcio" IN ($1, -1)
                   ORDER BY c."CD_LIQUIDA_SUBRUBRO", c."idConsorcio" = -1) t
    WHERE COALESCE($2, '') IN ('', '-1') OR t."CD_TIPO_CUENTA" = ANY (string_to_array($2, ',')::integer[])
    ORDER BY t."DS_LIQUIDA_SUBRUBRO", t."CD_LIQUIDA_SUBRUBRO";
$$;

-- The building's accounts (editadas: only its own rows, else also the shared ones it does not
-- replace) with their rubro; cancelled ones (LG_ANULADO) only when anuladas.
CREATE OR REPLACE FUNCTION cuentas_con_rubro(consorcio integer, anuladas boolean, editadas boolean)
RETURNS TABLE ("CD_LIQUIDA_SUBRUBRO" integer, "DS_LIQUIDA_SUBRUBRO" text, "CD_LIQUIDA_RUBRO" integer, "DS_LIQUIDA_RUBRO" text)
LANGUAGE sql STABLE AS $$
    SELECT t."CD_LIQUIDA_SUBRUBRO", t."DS_LIQUIDA_SUBRUBRO", t."CD_LIQUIDA_RUBRO", r."DS_LIQUIDA_RUBRO"
    FROM (SELECT DISTINCT ON (c."CD_LIQUIDA_SUBRUBRO") c.* FROM cuentas c
          WHERE c."idConsorcio" = $1 OR (NOT $3 AND c."idConsorcio" = -1)
          ORDER BY c."CD_LIQUIDA_SUBRUBRO", c."idConsorcio" = -1) t
    LEFT JOIN liquida_rubros r ON r."CD_LIQUIDA_RUBRO" = t."CD_LIQUIDA_RUBRO"
    WHERE $2 OR NOT t."LG_ANULADO"
    ORDER BY t."DS_LIQUIDA_SUBRUBRO", t."CD_LIQUIDA_SUBRUBRO";
$$;

-- Lines of one movement: the line's text, else its account, its supplier, the movement's text.
CREATE OR REPLACE FUNCTION detalles_movimiento(id_movimiento integer)
RETURNS TABLE ("Linea" integer, "Descripcion" text, "Importe" numeric)
LANGUAGE sql STABLE AS $$
    SELECT md."nroLinea",
           COALESCE(NULLIF(md.descripcion, ''), nombre_cuenta(md."idSubrubro", md."idConsorcio"),
                    (SELECT p."DS_PROVEED_NOMBRE" FROM proveed p WHERE p."CD_PROVEEDOR" = md."idProveedor"), m.descripcion),
           md.importe
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    WHERE md."idMovimiento" = $1
    ORDER BY md."nroLinea";
$$;

-- Funds of each building: incomes minus expenses of its lines.
CREATE OR REPLACE FUNCTION estado_financiero()
RETURNS TABLE ("IdConsorcio" integer, "NombreConsorcio" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."CD_CONSORCIO", c."DS_CONSORCIO_NOMBRE",
           COALESCE((SELECT sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END)
                     FROM movimientos_detalle md JOIN movimientos m ON m.id = md."idMovimiento"
                     WHERE md."idConsorcio" = c."CD_CONSORCIO" AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)), 0)
    FROM consorcios c
    ORDER BY c."CD_CONSORCIO";
$$;

-- Values of a bank account whose movements fall in the cash periods given ("yyyy-MM", empty or null
-- for open ends), income or expense by the movement; reconciled when the value or a
-- reconciliation of its movement says so. estado filters by that state (null: all). Saldo is left
-- at 0: the caller runs the balance.
CREATE OR REPLACE FUNCTION listado_conciliaciones(cuenta integer, periodo_desde text, periodo_hasta text, estado boolean)
RETURNS TABLE ("Id" integer, "IdValor" text, "Fecha" timestamp, "Descripcion" text, "Ingreso" numeric, "Egreso" numeric,
               "Saldo" numeric, "Conciliado" boolean, "Comentario" text)
LANGUAGE sql STABLE AS $$
    SELECT * FROM (
        SELECT v."ID_MOVIM", v."ID_VALOR", m.fecha, m.descripcion,
               CASE WHEN m.tipo = 0 THEN v."VL_IMPORTE" ELSE 0 END, CASE WHEN m.tipo = 0 THEN 0 ELSE v."VL_IMPORTE" END, 0::numeric,
               v.conciliado OR COALESCE(c.conciliado, false) AS conciliado, COALESCE(v.comentario, c.comentario)
        FROM caja_movim_valores v
        JOIN movimientos m ON m.id = v."ID_MOVIM"
        LEFT JOIN LATERAL (SELECT k.conciliado, k.comentario FROM conciliaciones k
                           WHERE k."idMovimiento" = v."ID_MOVIM" ORDER BY k.conciliado DESC, k.id LIMIT 1) c ON true
        WHERE v."CD_BANCO_CUENTA" = $1
          AND (COALESCE($2, '') = '' OR m."idPeriodoCaja" >= $2)
          AND (COALESCE($3, '') = '' OR m."idPeriodoCaja" <= $3)
          AND NOT movimiento_anulado(m)
        ORDER BY v."ID_MOVIM", v.id) t
    WHERE $4 IS NULL OR t.conciliado = $4;
$$;

-- Balance of a bank account before a cash period (periodo or periodo_desde) or before an instant
-- (_fecha): its incoming values minus its outgoing ones. periodo_desde is the period the
-- reconciliations listing starts at: given empty or null, the listing starts at the first
-- movement, so nothing comes before it ('*', its default, means not given).
CREATE OR REPLACE FUNCTION SaldoAnteriorCuenta(cuenta integer, periodo text DEFAULT NULL, periodo_desde text DEFAULT '*', _fecha timestamp DEFAULT NULL)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(sum(CASE m.tipo WHEN 0 THEN v."VL_IMPORTE" ELSE -v."VL_IMPORTE" END), 0)
    FROM caja_movim_valores v
    JOIN movimientos m ON m.id = v."ID_MOVIM"
    WHERE v."CD_BANCO_CUENTA" = $1 AND NOT movimiento_anulado(m)
      AND (NULLIF($2, '') IS NULL AND $3 = '*' OR m."idPeriodoCaja" < COALESCE(NULLIF($2, ''), $3, ''))
      AND ($4 IS NULL OR m.fecha < $4);
$$;

-- The same balance counting only reconciled values (as listado_conciliaciones marks them).
CREATE OR REPLACE FUNCTION SaldoConciliadoCuenta(cuenta integer, periodo_desde text)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(sum(CASE m.tipo WHEN 0 THEN v."VL_IMPORTE" ELSE -v."VL_IMPORTE" END), 0)
    FROM caja_movim_valores v
    JOIN movimientos m ON m.id = v."ID_MOVIM"
    WHERE v."CD_BANCO_CUENTA" = $1 AND NOT movimiento_anulado(m)
      AND m."idPeriodoCaja" < COALESCE($2, '')
      AND (v.conciliado OR EXISTS (SELECT 1 FROM conciliaciones k WHERE k."idMovimiento" = v."ID_MOVIM" AND k.conciliado));
$$;

-- Balance of one kind of value (CD_VALOR, e.g. "CH") in a box up to the end of the given day.
CREATE OR REPLACE FUNCTION SaldoValor(valor text, p_fecha timestamp, id_caja integer)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(sum(CASE m.tipo WHEN 0 THEN v."VL_IMPORTE" ELSE -v."VL_IMPORTE" END), 0)
    FROM caja_movim_valores v
    JOIN movimientos m ON m.id = v."ID_MOVIM"
    WHERE v."CD_VALOR" = $1 AND v."ID_CAJA" = $3 AND m.fecha < $2::date + 1 AND NOT movimiento_anulado(m);
$$;

-- Lines of the account ledger: each line of a building's movement under its account. Filters
-- (empty, null or <= 0 do not filter): the building's period, dates (fechaHasta excluded: the
-- caller passes the day after), a value kind present in the movement, movement type (< 0 both),
-- origin (the movement's tipoDoc as text), user, building, account, and the buildings' categoria.
-- paramSort: "cuenta" or "descripcion" sort by that before the date.
CREATE OR REPLACE FUNCTION select_reporte_cuentas(paramPeriodo text, fechaDesde text, fechaHasta text, cdValor text, tipoMov integer, paramSort text,
                                                  origenMov text, usuario integer, consorcio integer, cuenta integer, categoria integer)
RETURNS TABLE ("Fecha" timestamp, "Cuenta" text, "Descripcion" text, "Ingreso" numeric, "Egreso" numeric)
LANGUAGE sql STABLE AS $$
    SELECT t.fecha, t.cuenta, t.descripcion, t.ingreso, t.egreso FROM (
        SELECT m.fecha, nombre_cuenta(md."idSubrubro", md."idConsorcio") AS cuenta, COALESCE(NULLIF(md.descripcion, ''), m.descripcion) AS descripcion,
               CASE WHEN m.tipo = 0 THEN md.importe ELSE 0 END AS ingreso, CASE WHEN m.tipo = 0 THEN 0 ELSE md.importe END AS egreso,
               md."idMovimiento", md."nroLinea"
        FROM movimientos_detalle md
        JOIN movimientos m ON m.id = md."idMovimiento"
        LEFT JOIN consorcios c ON c."CD_CONSORCIO" = md."idConsorcio"
        WHERE NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
          AND (COALESCE($1, '') = '' OR md."idPeriodo" = $1)
          AND m.fecha >= COALESCE(NULLIF($2, '')::date, '-infinity') AND m.fecha < COALESCE(NULLIF($3, '')::date, 'infinity')
          AND (COALESCE($4, '') = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_VALOR" = $4))
          AND ($5 < 0 OR m.tipo = $5)
          AND (COALESCE($7, '') = '' OR m."tipoDoc"::text = $7)
          AND ($8 <= 0 OR m."idUsuario" = $8)
          AND ($9 <= 0 OR md."idConsorcio" = $9)
          AND ($10 <= 0 OR md."idSubrubro" = $10)
          AND ($11 <= 0 OR c.categoria = $11)) t
    ORDER BY CASE lower($6) WHEN 'cuenta' THEN t.cuenta WHEN 'descripcion' THEN t.descripcion END, t.fecha, t."idMovimiento", t."nroLinea";
$$;

-- Balance of the same lines before the period (and, within it, before _fecha) or, with no period,
-- before _fecha; with neither, the whole balance.
CREATE OR REPLACE FUNCTION SaldoAnteriorCuentaContable(_consorcio integer, cuenta integer, _fecha timestamp, _periodo text, categoria integer)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END), 0)
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    LEFT JOIN consorcios c ON c."CD_CONSORCIO" = md."idConsorcio"
    WHERE NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
      AND ($1 <= 0 OR md."idConsorcio" = $1)
      AND ($2 <= 0 OR md."idSubrubro" = $2)
      AND ($5 <= 0 OR c.categoria = $5)
      AND CASE WHEN COALESCE($4, '') = '' THEN $3 IS NULL OR m.fecha < $3
               ELSE md."idPeriodo" < $4 OR (md."idPeriodo" = $4 AND m.fecha < $3) END;
$$;

-- Per account of the building: incomes, expenses and their difference in the period.
CREATE OR REPLACE FUNCTION BalanceConsorcio(consorcio integer, periodo text)
RETURNS TABLE ("Cuenta" text, "Ingresos" numeric, "Egresos" numeric, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT t.cuenta, sum(t.ingreso), sum(t.egreso), sum(t.ingreso - t.egreso) FROM (
        SELECT COALESCE(nombre_cuenta(md."idSubrubro", md."idConsorcio"),
                        (SELECT f.nombre FROM conceptosfacturacion f WHERE f.id = md."idConcepto"), m.descripcion) AS cuenta,
               CASE WHEN m.tipo = 0 THEN md.importe ELSE 0 END AS ingreso, CASE WHEN m.tipo = 0 THEN 0 ELSE md.importe END AS egreso
        FROM movimientos_detalle md
        JOIN movimientos m ON m.id = md."idMovimiento"
        WHERE md."idConsorcio" = $1 AND md."idPeriodo" = $2
          AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)) t
    GROUP BY t.cuenta
    ORDER BY t.cuenta;
$$;

-- The building's own bank accounts (CD_CONSORCIO_ASOCIADO) that are not voided, with their balance.
CREATE OR REPLACE FUNCTION SaldoCuentaExclusivaConsorcio(consorcio integer)
RETURNS TABLE ("Nombre" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT b."DS_BANCO_CUENTA_NOMBRE", SaldoAnteriorCuenta(b."CD_BANCO_CUENTA")
    FROM bancos_cuentas b
    WHERE b."CD_CONSORCIO_ASOCIADO" = $1 AND NOT COALESCE(b."LG_ANULADO", false)
    ORDER BY b."DS_BANCO_CUENTA_NOMBRE";
$$;

-- Assets of the building at the end of a period: each of its own bank accounts, the rest of its
-- funds (incomes minus expenses of its lines) as cash, and what its units still owe.
CREATE OR REPLACE FUNCTION SaldoCuentasActivo(_consorcio integer, _periodo text)
RETURNS TABLE ("Nombre" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    WITH cuentas_banco AS (
        SELECT b."DS_BANCO_CUENTA_NOMBRE" AS nombre,
               COALESCE((SELECT sum(CASE m.tipo WHEN 0 THEN v."VL_IMPORTE" ELSE -v."VL_IMPORTE" END)
                         FROM caja_movim_valores v JOIN movimientos m ON m.id = v."ID_MOVIM"
                         WHERE v."CD_BANCO_CUENTA" = b."CD_BANCO_CUENTA" AND m."idPeriodoCaja" <= $2 AND NOT movimiento_anulado(m)), 0) AS saldo
        FROM bancos_cuentas b
        WHERE b."CD_CONSORCIO_ASOCIADO" = $1 AND NOT COALESCE(b."LG_ANULADO", false)),
    fondos AS (
        SELECT COALESCE(sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END), 0) AS saldo
        FROM movimientos_detalle md JOIN movimientos m ON m.id = md."idMovimiento"
        WHERE md."idConsorcio" = $1 AND md."idPeriodo" <= $2 AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m))
    SELECT nombre, saldo FROM cuentas_banco
    UNION ALL
    SELECT 'Caja', (SELECT saldo FROM fondos) - COALESCE((SELECT sum(saldo) FROM cuentas_banco), 0)
    UNION ALL
    SELECT 'Expensas a cobrar', COALESCE(sum(u."VL_SALDO"), 0)
    FROM unidades_cbtes u
    WHERE u."CD_CONSORCIO" = $1 AND u."ID_PERIODO" <= $2 AND NOT u."LG_ANULADO";
$$;

-- Liabilities of the building at the end of a period: per supplier, the unpaid balance of its
-- vouchers of the building up to that period.
CREATE OR REPLACE FUNCTION SaldoCuentasPasivo(_consorcio integer, _periodo text)
RETURNS TABLE ("Nombre" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT p."DS_PROVEED_NOMBRE", sum(d."VL_SALDO")
    FROM proveed_cbtes_detalle d
    JOIN proveed_cbtes c ON c."ID_CBTE" = d."ID_CBTE"
    LEFT JOIN proveed p ON p."CD_PROVEEDOR" = c."CD_PROVEEDOR"
    WHERE d."CD_CONSORCIO" = $1 AND d."DS_PERIODO" <= $2 AND NOT d.anulado AND NOT c."LG_ANULADO"
    GROUP BY c."CD_PROVEEDOR", p."DS_PROVEED_NOMBRE"
    HAVING sum(d."VL_SALDO") <> 0
    ORDER BY p."DS_PROVEED_NOMBRE";
$$;

-- The building's accounts whose balance (incomes minus expenses) up to the period is positive.
CREATE OR REPLACE FUNCTION SaldoCuentasPositivo(_consorcio integer, _periodo text)
RETURNS TABLE ("Nombre" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT nombre_cuenta(md."idSubrubro", $1), sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END)
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    WHERE md."idConsorcio" = $1 AND md."idPeriodo" <= $2 AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
    GROUP BY md."idSubrubro"
    HAVING sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END) > 0
    ORDER BY 1;
$$;

-- Totals of SaldoCuentasActivo and SaldoCuentasPasivo and their difference.
CREATE OR REPLACE FUNCTION BalancePatrimonialConsorcio(consorcio integer, periodo text)
RETURNS TABLE ("Activo" numeric, "Pasivo" numeric, "Patrimonio" numeric)
LANGUAGE sql STABLE AS $$
    SELECT a, p, a - p
    FROM (SELECT COALESCE((SELECT sum("Saldo") FROM SaldoCuentasActivo($1, $2)), 0) AS a,
                 COALESCE((SELECT sum("Saldo") FROM SaldoCuentasPasivo($1, $2)), 0) AS p) t;
$$;

-- Lines of the period of the building (consorcio <= 0: of every building of the categoria, <= 0
-- all) under their account: the movements of its funds.
CREATE OR REPLACE FUNCTION movimientos_cuentas_activo_periodo(paramPeriodo text, consorcio integer, categoria integer)
RETURNS TABLE ("Fecha" timestamp, "Cuenta" text, "Descripcion" text, "Ingreso" numeric, "Egreso" numeric)
LANGUAGE sql STABLE AS $$
    SELECT m.fecha, nombre_cuenta(md."idSubrubro", md."idConsorcio"), COALESCE(NULLIF(md.descripcion, ''), m.descripcion),
           CASE WHEN m.tipo = 0 THEN md.importe ELSE 0 END, CASE WHEN m.tipo = 0 THEN 0 ELSE md.importe END
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    JOIN consorcios c ON c."CD_CONSORCIO" = md."idConsorcio"
    WHERE md."idPeriodo" = $1 AND ($2 <= 0 OR md."idConsorcio" = $2) AND ($3 <= 0 OR c.categoria = $3)
      AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
    ORDER BY m.fecha, md."idMovimiento", md."nroLinea";
$$;

-- The building's expense lines (by default; tipoMov < 0 both types) with their account, supplier,
-- voucher and unit. Filters as select_reporte_cuentas (dates inclusive); voided lines come with
-- anulado true. paramSort: "cuenta" or "proveedor" sort by that before the date.
CREATE OR REPLACE FUNCTION select_egresos_periodo(paramPeriodo text, fechaDesde text, fechaHasta text, cdValor text, tipoMov integer, paramSort text,
                                                  origenMov text, idUsuario integer, idConsorcio integer)
RETURNS TABLE ("idImporte" integer, "idMovimiento" integer, "nroLinea" integer, "idCbteDetalle" integer, "idUnidadOperativa" integer,
               "idConsorcio" integer, periodo text, "periodoCbte" text, "idProveedor" integer, "nombreProveedor" text,
               "nroCbteProveedor" text, "nombreUnidad" text, "idCuenta" integer, "SubCuenta" integer, "idRubro" integer, "IdRubro" integer,
               "idSubrubro" integer, "IdSubRubro" integer, rubro text, subrubro text, "conceptoFacturacion" text, "numeroFactura" text,
               fecha timestamp, "bDI" text, observaciones text, descripcion text, importe numeric, "importeSinIva" numeric,
               centavos numeric, "IGE_neto" numeric, "ImportePagado" numeric, tipo text, "TipoMovimiento" integer, seccion text,
               orden integer, orden2 integer, fila integer, "OrdenImpresion" integer, exenta boolean, "Prorrateable" boolean,
               origen text, anulado boolean, "esDolares" integer)
LANGUAGE sql STABLE AS $$
    SELECT (row_number() OVER w)::integer, t."idMovimiento", t."nroLinea", t."idCbteDetalle", NULL::integer,
           t."idConsorcio", t."idPeriodo", t."DS_PERIODO", t."idProveedor", t."DS_PROVEED_NOMBRE",
           t."NO_CBTE", t.unidad, t."idSubrubro", t."idSubrubro", t."idRubro", t."idRubro",
           t."idSubrubro", t."idSubrubro", t.rubro, t.subrubro, t.concepto, COALESCE(t."NO_CBTE_DETALLE", t."NO_CBTE"),
           t.fecha, t."CD_CBTE", t.observaciones, t.descripcion, t.importe, NULL::numeric,
           t.importe - trunc(t.importe), NULL::numeric, t.importe, CASE t.tipo WHEN 0 THEN 'Ingreso' ELSE 'Egreso' END, t.tipo, t.seccion::text,
           (row_number() OVER w)::integer, NULL::integer, NULL::integer, NULL::integer, NULL::boolean, t.unidad IS NULL,
           t."tipoDoc"::text, t.anulado, NULL::integer
    FROM (
        SELECT md."idMovimiento", md."nroLinea", md."idCbteDetalle", md."idConsorcio", md."idPeriodo", d."DS_PERIODO", md."idProveedor",
               p."DS_PROVEED_NOMBRE", c."NO_CBTE", c."CD_CBTE", d."NO_CBTE_DETALLE", u."ID_UNIDAD" AS unidad, md."idSubrubro",
               nombre_cuenta(md."idSubrubro", md."idConsorcio") AS subrubro, r."CD_LIQUIDA_RUBRO" AS "idRubro", r."DS_LIQUIDA_RUBRO" AS rubro,
               r."CD_LIQUIDA_SECCION" AS seccion, f.nombre AS concepto, m.fecha,
               m.descripcion AS observaciones, md.descripcion, md.importe, m.tipo, m."tipoDoc",
               COALESCE(md.anulado, false) OR movimiento_anulado(m) AS anulado
        FROM movimientos_detalle md
        JOIN movimientos m ON m.id = md."idMovimiento"
        LEFT JOIN proveed p ON p."CD_PROVEEDOR" = md."idProveedor"
        LEFT JOIN proveed_cbtes c ON c."ID_CBTE" = md."idCbteDetalle" AND md."idProveedor" > 0
        LEFT JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE" AND d."NO_LINEA" = md."noLineaDetalle"
        LEFT JOIN unidades u ON u."ID_UNIDAD" = md."idUnidad" AND u."CD_CONSORCIO" = md."idConsorcio"
        LEFT JOIN conceptosfacturacion f ON f.id = md."idConcepto"
        LEFT JOIN liquida_rubros r ON r."CD_LIQUIDA_RUBRO" = (cuenta_consorcio(md."idSubrubro", md."idConsorcio"))."CD_LIQUIDA_RUBRO"
        WHERE (COALESCE($1, '') = '' OR md."idPeriodo" = $1)
          AND m.fecha >= COALESCE(NULLIF($2, '')::date, '-infinity') AND m.fecha < COALESCE(NULLIF($3, '')::date + 1, 'infinity')
          AND (COALESCE($4, '') = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_VALOR" = $4))
          AND ($5 < 0 OR m.tipo = $5)
          AND (COALESCE($7, '') = '' OR m."tipoDoc"::text = $7)
          AND ($8 <= 0 OR m."idUsuario" = $8)
          AND ($9 <= 0 OR md."idConsorcio" = $9)) t
    WINDOW w AS (ORDER BY CASE lower($6) WHEN 'cuenta' THEN t.subrubro WHEN 'proveedor' THEN t."DS_PROVEED_NOMBRE" END, t.fecha, t."idMovimiento", t."nroLinea")
    ORDER BY 1;
$$;

-- Movements of a building, one row each with the building's part (its lines). Filters as
-- select_reporte_cuentas (dates inclusive). Voided movements and counter movements are listed
-- (anulado; movimiento_anulado is the movement a counter movement voids).
CREATE OR REPLACE FUNCTION select_reporte_consorcio(paramPeriodo text, fechaDesde text, fechaHasta text, cdValor text, tipoMov integer, paramSort text,
                                                    origenMov text, idUsuario integer, consorcio integer)
RETURNS TABLE ("idMovimiento" integer, fecha timestamp, "idPeriodo" text, descripcion text, tipo integer, "tipoDoc" integer,
               ingreso numeric, egreso numeric, anulado boolean, movimiento_anulado integer, "idUsuario" integer, usuario text)
LANGUAGE sql STABLE AS $$
    SELECT m.id, m.fecha, min(md."idPeriodo"), m.descripcion, m.tipo, m."tipoDoc",
           CASE WHEN m.tipo = 0 THEN sum(md.importe) ELSE 0 END, CASE WHEN m.tipo = 0 THEN 0 ELSE sum(md.importe) END,
           movimiento_anulado(m) AND movimiento_que_anula(m) IS NULL, movimiento_que_anula(m), m."idUsuario",
           (SELECT u."DS_USUARIO" FROM usuarios u WHERE u."ID_USUARIO" = m."idUsuario")
    FROM movimientos m
    JOIN movimientos_detalle md ON md."idMovimiento" = m.id
    WHERE md."idConsorcio" = $9
      AND (COALESCE($1, '') = '' OR md."idPeriodo" = $1)
      AND m.fecha >= COALESCE(NULLIF($2, '')::date, '-infinity') AND m.fecha < COALESCE(NULLIF($3, '')::date + 1, 'infinity')
      AND (COALESCE($4, '') = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_VALOR" = $4))
      AND ($5 < 0 OR m.tipo = $5)
      AND (COALESCE($7, '') = '' OR m."tipoDoc"::text = $7)
      AND ($8 <= 0 OR m."idUsuario" = $8)
    GROUP BY m.id
    ORDER BY CASE lower($6) WHEN 'descripcion' THEN m.descripcion END, CASE lower($6) WHEN 'id' THEN m.id END, m.fecha, m.id;
$$;

-- Lines of the building's movements with their account, supplier and unit. Filters as
-- select_reporte_consorcio; anulados false leaves out voided lines and counter movements;
-- usarFechaAlt filters and shows the entry date (fechaAlta) instead of the movement date.
CREATE OR REPLACE FUNCTION select_reporte_consorcio_detallado(paramPeriodo text, fechaDesde text, fechaHasta text, cdValor text, tipoMov integer,
                                                              paramSort text, origenMov text, usuario integer, consorcio integer,
                                                              anulados boolean, usarFechaAlt boolean)
RETURNS TABLE ("idMovimiento" integer, "nroLinea" integer, fecha timestamp, "idPeriodo" text, descripcion text, "descripcionMovimiento" text,
               tipo integer, "idSubrubro" integer, cuenta text, "idProveedor" integer, proveedor text, "idUnidad" text,
               ingreso numeric, egreso numeric, anulado boolean, movimiento_anulado integer, "idUsuario" integer)
LANGUAGE sql STABLE AS $$
    SELECT * FROM (
        SELECT md."idMovimiento", md."nroLinea", CASE WHEN $11 THEN m."fechaAlta" ELSE m.fecha END AS fecha, md."idPeriodo",
               COALESCE(NULLIF(md.descripcion, ''), m.descripcion) AS descripcion, m.descripcion AS descripcion_movimiento, m.tipo,
               md."idSubrubro", nombre_cuenta(md."idSubrubro", md."idConsorcio") AS cuenta, md."idProveedor",
               (SELECT p."DS_PROVEED_NOMBRE" FROM proveed p WHERE p."CD_PROVEEDOR" = md."idProveedor"), md."idUnidad",
               CASE WHEN m.tipo = 0 THEN md.importe ELSE 0 END, CASE WHEN m.tipo = 0 THEN 0 ELSE md.importe END,
               COALESCE(md.anulado, false) OR (movimiento_anulado(m) AND movimiento_que_anula(m) IS NULL), movimiento_que_anula(m), m."idUsuario"
        FROM movimientos_detalle md
        JOIN movimientos m ON m.id = md."idMovimiento"
        WHERE md."idConsorcio" = $9
          AND ($10 OR NOT (COALESCE(md.anulado, false) OR movimiento_anulado(m)))
          AND (COALESCE($1, '') = '' OR md."idPeriodo" = $1)
          AND (COALESCE($4, '') = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_VALOR" = $4))
          AND ($5 < 0 OR m.tipo = $5)
          AND (COALESCE($7, '') = '' OR m."tipoDoc"::text = $7)
          AND ($8 <= 0 OR m."idUsuario" = $8)) t
    WHERE t.fecha >= COALESCE(NULLIF($2, '')::date, '-infinity') AND t.fecha < COALESCE(NULLIF($3, '')::date + 1, 'infinity')
    ORDER BY CASE lower($6) WHEN 'cuenta' THEN t.cuenta WHEN 'descripcion' THEN t.descripcion END, t.fecha, t."idMovimiento", t."nroLinea";
$$;

-- Values moved through a box or a bank account, by cash period (paramPeriodo to
-- paramPeriodoHasta) and dates (inclusive), empty values not filtering. tipoMov
-- (Enums.TipoMovimiento): 0 the box's values other than bank ones (id_caja <= 0: every box), 1 the
-- bank account's values (idCuenta <= 0: every bank value), -1 the values of the box and of the
-- account given. cdValor, origenMov (tipoDoc) and idUsuario filter as in select_reporte_cuentas.
CREATE OR REPLACE FUNCTION movimientos_por_cuenta_2(paramPeriodo text, paramPeriodoHasta text, fechaDesde text, fechaHasta text, cdValor text,
                                                    tipoMov integer, paramSort text, origenMov text, idUsuario integer, idCuenta integer, id_caja integer)
RETURNS TABLE ("idMovimiento" integer, fecha timestamp, "fechaAlta" timestamp, "idPeriodo" text, descripcion text, tipo integer,
               "CD_VALOR" text, "ID_VALOR" text, "NO_VALOR" integer, "CD_BANCO" text, "CD_BANCO_CUENTA" numeric, cuenta text,
               "ID_CAJA" smallint, ingreso numeric, egreso numeric, conciliado boolean, anulado boolean, movimiento_anulado integer,
               "idUsuario" integer)
LANGUAGE sql STABLE AS $$
    SELECT m.id, m.fecha, m."fechaAlta", m."idPeriodoCaja", m.descripcion, m.tipo,
           v."CD_VALOR", v."ID_VALOR", v."NO_VALOR", v."CD_BANCO", v."CD_BANCO_CUENTA", nombre_cuenta_valor(v),
           v."ID_CAJA", CASE WHEN m.tipo = 0 THEN v."VL_IMPORTE" ELSE 0 END, CASE WHEN m.tipo = 0 THEN 0 ELSE v."VL_IMPORTE" END,
           v.conciliado, movimiento_anulado(m) AND movimiento_que_anula(m) IS NULL, movimiento_que_anula(m), m."idUsuario"
    FROM caja_movim_valores v
    JOIN movimientos m ON m.id = v."ID_MOVIM"
    WHERE CASE $6
              WHEN 0 THEN ($11 <= 0 OR v."ID_CAJA" = $11) AND v."CD_VALOR" <> 'BD'
              WHEN 1 THEN ($10 <= 0 OR v."CD_BANCO_CUENTA" = $10) AND v."CD_VALOR" = 'BD'
              ELSE ($11 <= 0 OR v."ID_CAJA" = $11) AND ($10 <= 0 OR v."CD_BANCO_CUENTA" = $10) END
      AND (COALESCE($1, '') = '' OR m."idPeriodoCaja" >= $1) AND (COALESCE($2, '') = '' OR m."idPeriodoCaja" <= $2)
      AND m.fecha >= COALESCE(NULLIF($3, '')::date, '-infinity') AND m.fecha < COALESCE(NULLIF($4, '')::date + 1, 'infinity')
      AND (COALESCE($5, '') = '' OR v."CD_VALOR" = $5)
      AND (COALESCE($8, '') = '' OR m."tipoDoc"::text = $8)
      AND ($9 <= 0 OR m."idUsuario" = $9)
    ORDER BY CASE lower($7) WHEN 'descripcion' THEN m.descripcion WHEN 'valor' THEN v."ID_VALOR" END, m.fecha, m.id, v.id;
$$;

-- Bank movements not identified (lines of "Otros ingresos varios", aplicacionPago 16): applied once
-- given to a building or to the administration (idConsorcio no longer -2), on the date of the
-- movement they were applied with. Null filters do not filter; mostrar true lists only those not
-- applied; alta_* filter the entry date, entre_* the amount, cd_banco and id_cuenta the bank value.
CREATE OR REPLACE FUNCTION listado_movimientos_bancarios_sin_identificar(mostrar boolean, alta_desde timestamp, alta_hasta timestamp,
                                                                         aplicado_desde timestamp, aplicado_hasta timestamp, id_usuario integer,
                                                                         cd_banco text, id_cuenta integer, entre_desde numeric, entre_hasta numeric)
RETURNS TABLE ("Id" integer, "Fecha" timestamp, "Descripcion" text, "Importe" numeric, "Aplicado" boolean)
LANGUAGE sql STABLE AS $$
    SELECT m.id, m.fecha, COALESCE(NULLIF(md.descripcion, ''), m.descripcion), md.importe, md."idConsorcio" IS DISTINCT FROM -2
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    LEFT JOIN movimientos a ON a.id = md."idCbteDetalle" AND md."idConsorcio" IS DISTINCT FROM -2
    WHERE md."aplicacionPago" = 16 AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
      AND (NOT COALESCE($1, false) OR md."idConsorcio" = -2)
      AND ($2 IS NULL OR m."fechaAlta" >= $2) AND ($3 IS NULL OR m."fechaAlta" < $3::date + 1)
      AND ($4 IS NULL OR a.fecha >= $4) AND ($5 IS NULL OR a.fecha < $5::date + 1)
      AND ($6 IS NULL OR m."idUsuario" = $6)
      AND ($7 IS NULL OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_BANCO" = $7))
      AND ($8 IS NULL OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v."ID_MOVIM" = m.id AND v."CD_BANCO_CUENTA" = $8))
      AND ($9 IS NULL OR md.importe >= $9) AND ($10 IS NULL OR md.importe <= $10)
    ORDER BY m.fecha, m.id, md."nroLinea";
$$;

-- Balance of the building's funds at the start of each of its periods in the range.
CREATE OR REPLACE FUNCTION obtener_saldos_iniciales_consorcio(consorcio integer, periodo_desde text, periodo_hasta text)
RETURNS TABLE ("Periodo" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT p.periodo,
           COALESCE((SELECT sum(CASE m.tipo WHEN 0 THEN md.importe ELSE -md.importe END)
                     FROM movimientos_detalle md JOIN movimientos m ON m.id = md."idMovimiento"
                     WHERE md."idConsorcio" = $1 AND md."idPeriodo" < p.periodo
                       AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)), 0)
    FROM periodos p
    WHERE p."idConsorcio" = $1 AND p.periodo BETWEEN $2 AND $3
    ORDER BY p.periodo;
$$;

-- The building's incomes per period of the range.
CREATE OR REPLACE FUNCTION obtener_ingresos_consorcio_periodo(consorcio integer, periodo_desde text, periodo_hasta text)
RETURNS TABLE ("Periodo" text, "Importe" numeric)
LANGUAGE sql STABLE AS $$
    SELECT md."idPeriodo", sum(md.importe)
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    WHERE md."idConsorcio" = $1 AND md."idPeriodo" BETWEEN $2 AND $3 AND m.tipo = 0
      AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
    GROUP BY md."idPeriodo"
    ORDER BY md."idPeriodo";
$$;

-- The building's expenses per period and account in the range, with the account's rubro name.
CREATE OR REPLACE FUNCTION select_resumen_egresos(periodoDesde text, periodoHasta text, idConsorcio integer)
RETURNS TABLE ("Periodo" text, "Rubro" text, "Cuenta" text, "Importe" numeric)
LANGUAGE sql STABLE AS $$
    SELECT md."idPeriodo", (SELECT r."DS_LIQUIDA_RUBRO" FROM liquida_rubros r WHERE r."CD_LIQUIDA_RUBRO" = (cuenta_consorcio(md."idSubrubro", $3))."CD_LIQUIDA_RUBRO"),
           nombre_cuenta(md."idSubrubro", $3), sum(md.importe)
    FROM movimientos_detalle md
    JOIN movimientos m ON m.id = md."idMovimiento"
    WHERE md."idConsorcio" = $3 AND md."idPeriodo" BETWEEN $1 AND $2 AND m.tipo = 1
      AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)
    GROUP BY md."idPeriodo", md."idSubrubro"
    ORDER BY 1, 3;
$$;

-- The building's incomes per period, unit and concept (billing concept, else the line's or the
-- movement's text) in the range.
CREATE OR REPLACE FUNCTION select_resumen_ingresos(periodoDesde text, periodoHasta text, idConsorcio integer)
RETURNS TABLE ("Periodo" text, "IdUnidad" text, "Descripcion" text, "Importe" numeric)
LANGUAGE sql STABLE AS $$
    SELECT t."idPeriodo", t."idUnidad", t.descripcion, sum(t.importe) FROM (
        SELECT md."idPeriodo", md."idUnidad", md.importe,
               COALESCE((SELECT f.nombre FROM conceptosfacturacion f WHERE f.id = md."idConcepto"), NULLIF(md.descripcion, ''), m.descripcion) AS descripcion
        FROM movimientos_detalle md
        JOIN movimientos m ON m.id = md."idMovimiento"
        WHERE md."idConsorcio" = $3 AND md."idPeriodo" BETWEEN $1 AND $2 AND m.tipo = 0
          AND NOT COALESCE(md.anulado, false) AND NOT movimiento_anulado(m)) t
    GROUP BY t."idPeriodo", t."idUnidad", t.descripcion
    ORDER BY 1, 2, 3;
$$;
