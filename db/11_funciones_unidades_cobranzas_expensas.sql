-- Stored functions on units, collections (cobranzas) and expenses (expensas).
-- Periods are "yyyy-MM" text. A unit owes its vouchers (unidades_cbtes.VL_TOTAL) and interest
-- (intereses.interes) and is credited with what its receipts collected (unidades_recibo.total, or by
-- period the lines of the collection movements, movimientos_detalle with idRecibo). What is still
-- pending: vouchers' VL_SALDO, interest's saldo and the credit left by payments on account (receipt
-- lines "PC", negative VL_SALDO). An empty unit id or "00-000" means every unit.

-- Pending items of the units of a consorcio (every consorcio when NULL): one row per item.
CREATE OR REPLACE FUNCTION pendientes_unidades(id_consorcio integer)
RETURNS TABLE (id_unidad text, cd_consorcio integer, id_periodo text, saldo numeric) LANGUAGE sql STABLE AS $$
    SELECT c."ID_UNIDAD", c."CD_CONSORCIO", c."ID_PERIODO", c."VL_SALDO" FROM unidades_cbtes c
    WHERE NOT c."LG_ANULADO" AND c."VL_SALDO" <> 0 AND (pendientes_unidades.id_consorcio IS NULL OR c."CD_CONSORCIO" = pendientes_unidades.id_consorcio)
    UNION ALL
    SELECT i."idUnidad", i."idConsorcio", i."idPeriodo", i.saldo FROM intereses i
    WHERE i.saldo <> 0 AND (pendientes_unidades.id_consorcio IS NULL OR i."idConsorcio" = pendientes_unidades.id_consorcio)
    UNION ALL
    SELECT l."ID_UNIDAD", l."CD_CONSORCIO", l."ID_PERIODO_CAJA", l."VL_SALDO" FROM unidades_recibos l
    JOIN unidades_recibo r ON r."idRecibo" = l."ID_RECIBO"
    WHERE l."CD_CBTE_CONCEPTO" = 'PC' AND l."VL_ACUENTA" <> 0 AND l."VL_SALDO" <> 0 AND NOT l."LG_ANULADO" AND NOT r.anulado
      AND (pendientes_unidades.id_consorcio IS NULL OR l."CD_CONSORCIO" = pendientes_unidades.id_consorcio)
$$;

-- What a unit owes and pays, dated: vouchers by issue date, interest by the opening of the period
-- it reaches, receipts (negative) by their date.
CREATE OR REPLACE FUNCTION movimientos_cuenta_unidad(unidad text)
RETURNS TABLE (momento timestamp, detalle text, importe numeric) LANGUAGE sql STABLE AS $$
    SELECT COALESCE(c."DT_EMISION", c."DT_ALTA"), concat(COALESCE(c."DS_CBTE_DETALLE", c."CD_CBTE_CONCEPTO"), ' ', c."ID_PERIODO"), COALESCE(c."VL_TOTAL", 0)
    FROM unidades_cbtes c WHERE c."ID_UNIDAD" = movimientos_cuenta_unidad.unidad AND NOT c."LG_ANULADO"
    UNION ALL
    SELECT p.apertura, 'Intereses ' || i."idPeriodo" || ' al ' || i."alPeriodo", i.interes
    FROM intereses i JOIN periodos p ON p."idConsorcio" = i."idConsorcio" AND p.periodo = i."alPeriodo"
    WHERE i."idUnidad" = movimientos_cuenta_unidad.unidad
    UNION ALL
    SELECT r.fecha, 'Recibo ' || r."idRecibo", -r.total
    FROM unidades_recibo r WHERE r."idUnidad" = movimientos_cuenta_unidad.unidad AND NOT r.anulado
$$;

-- Balance of the unit before the date.
CREATE OR REPLACE FUNCTION SaldoAnteriorUnidad(unidad text, fecha timestamp)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(sum(m.importe), 0) FROM movimientos_cuenta_unidad(SaldoAnteriorUnidad.unidad) m WHERE m.momento < SaldoAnteriorUnidad.fecha
$$;

-- Account statement of the unit between two dates (the whole day of hasta), with the running
-- balance starting from the balance before desde.
CREATE OR REPLACE FUNCTION ResumenCuentaUnidad(unidad text, desde timestamp, hasta timestamp)
RETURNS TABLE ("Fecha" timestamp, "Descripcion" text, "Debe" numeric, "Haber" numeric, "Saldo" numeric) LANGUAGE sql STABLE AS $$
    SELECT m.momento, m.detalle, GREATEST(m.importe, 0), GREATEST(-m.importe, 0),
           SaldoAnteriorUnidad(ResumenCuentaUnidad.unidad, ResumenCuentaUnidad.desde)
           + sum(m.importe) OVER (ORDER BY m.momento, m.detalle ROWS UNBOUNDED PRECEDING)
    FROM movimientos_cuenta_unidad(ResumenCuentaUnidad.unidad) m
    WHERE m.momento >= ResumenCuentaUnidad.desde AND m.momento < date_trunc('day', ResumenCuentaUnidad.hasta) + interval '1 day'
    ORDER BY m.momento, m.detalle
$$;

-- Vouchers of the consorcio's units with filters: annulled ones only when asked, paid ones only
-- with saldoCero; period, unit and concept code when given; desde/hasta bound the issue date
-- ("yyyy-MM-dd", or "yyyy-MM" for whole months).
CREATE OR REPLACE FUNCTION ResumenCuentaUnidades(idConsorcio integer, anulado boolean, saldoCero boolean, periodo text, idUnidad text, concepto text, desde text, hasta text)
RETURNS TABLE ("ID_UNIDAD" text, "ID_PERIODO" text, "DT_EMISION" timestamp, "Descripcion" text, "Importe" numeric, "Saldo" numeric) LANGUAGE sql STABLE AS $$
    SELECT c."ID_UNIDAD", c."ID_PERIODO", c."DT_EMISION",
           concat(c."CD_CBTE_CONCEPTO", ' - ', c."DS_CBTE_DETALLE", CASE WHEN c."LG_ANULADO" THEN ' (anulado)' END),
           COALESCE(c."VL_TOTAL", 0), COALESCE(c."VL_SALDO", 0)
    FROM unidades_cbtes c
    WHERE c."CD_CONSORCIO" = ResumenCuentaUnidades.idConsorcio
      AND (ResumenCuentaUnidades.anulado OR NOT c."LG_ANULADO")
      AND (ResumenCuentaUnidades.saldoCero OR COALESCE(c."VL_SALDO", 0) <> 0)
      AND (COALESCE(ResumenCuentaUnidades.periodo, '') = '' OR c."ID_PERIODO" = ResumenCuentaUnidades.periodo)
      AND (COALESCE(ResumenCuentaUnidades.idUnidad, '') IN ('', '00-000') OR c."ID_UNIDAD" = ResumenCuentaUnidades.idUnidad)
      AND (COALESCE(ResumenCuentaUnidades.concepto, '') = '' OR c."CD_CBTE_CONCEPTO" = ResumenCuentaUnidades.concepto)
      AND (COALESCE(ResumenCuentaUnidades.desde, '') = '' OR left(to_char(c."DT_EMISION", 'YYYY-MM-DD'), length(ResumenCuentaUnidades.desde)) >= ResumenCuentaUnidades.desde)
      AND (COALESCE(ResumenCuentaUnidades.hasta, '') = '' OR left(to_char(c."DT_EMISION", 'YYYY-MM-DD'), length(ResumenCuentaUnidades.hasta)) <= ResumenCuentaUnidades.hasta)
    ORDER BY c."ID_UNIDAD", c."DT_EMISION", c."ID_CBTE"
$$;

-- What the unit (or every unit of the consorcio) can pay: its vouchers with a balance or unpaid
-- interest, and its payments on account still to apply (credits, idConcepto -3). Overdue vouchers
-- get, when asked, this period's interest at the period's rate (the consorcio's when the period
-- has none) unless it was already recorded for this period.
CREATE OR REPLACE FUNCTION CbtesUnidadesParaCobranza(idConsorcio integer, idUnidad text, fecha_vencimiento timestamp, calcular_intereses boolean)
RETURNS TABLE ("ID_CBTE" integer, "ID_CBTE_ORIGEN" integer, "noLinea" integer, "CD_CONSORCIO" integer, "ID_UNIDAD" text, "ID_PERIODO" text, "CD_CBTE_CONCEPTO" text,
               "idConcepto" integer, "DT_ALTA" timestamp, "DT_EMISION" timestamp, "VL_TOTAL" numeric, "VL_SALDO" numeric,
               intereses numeric, "interesCalculado" numeric, "saldoSumado" numeric, "aPagar" numeric) LANGUAGE sql STABLE AS $$
    WITH per AS (
        SELECT p.periodo, COALESCE(p.interes, co."PC_INTERES", 0) AS tasa
        FROM consorcios co LEFT JOIN periodos p ON p."idConsorcio" = co."CD_CONSORCIO" AND p."enCurso"
        WHERE co."CD_CONSORCIO" = CbtesUnidadesParaCobranza.idConsorcio LIMIT 1
    ), cb AS (
        SELECT c.*, COALESCE((SELECT sum(i.saldo) FROM intereses i WHERE i."idCbte" = c."ID_CBTE"), 0) AS int_pend,
               CASE WHEN CbtesUnidadesParaCobranza.calcular_intereses AND c."VL_SALDO" > 0 AND c."DT_VENCE" < CbtesUnidadesParaCobranza.fecha_vencimiento
                         AND NOT EXISTS (SELECT 1 FROM intereses i WHERE i."idCbte" = c."ID_CBTE" AND i."alPeriodo" = per.periodo)
                    THEN round(c."VL_SALDO" * per.tasa / 100, 2) ELSE 0 END AS int_calc
        FROM unidades_cbtes c, per
        WHERE c."CD_CONSORCIO" = CbtesUnidadesParaCobranza.idConsorcio AND NOT c."LG_ANULADO"
          AND (COALESCE(CbtesUnidadesParaCobranza.idUnidad, '') IN ('', '00-000') OR c."ID_UNIDAD" = CbtesUnidadesParaCobranza.idUnidad)
    )
    SELECT * FROM (
        SELECT cb."ID_CBTE", cb."ID_CBTE_ORIGEN", 0, cb."CD_CONSORCIO", cb."ID_UNIDAD", cb."ID_PERIODO", cb."CD_CBTE_CONCEPTO", cb."idConcepto",
               cb."DT_ALTA", COALESCE(cb."DT_EMISION", cb."DT_ALTA"), cb."VL_TOTAL", cb."VL_SALDO", cb.int_pend, cb.int_calc,
               cb."VL_SALDO" + cb.int_pend + cb.int_calc, cb."VL_SALDO" + cb.int_pend + cb.int_calc
        FROM cb WHERE cb."VL_SALDO" <> 0 OR cb.int_pend <> 0
        UNION ALL
        SELECT l."ID_RECIBO", NULL::integer, l."noLinea"::integer, l."CD_CONSORCIO", l."ID_UNIDAD", l."ID_PERIODO_CAJA", l."CD_CBTE_CONCEPTO", -3,
               l."DT_ALTA", COALESCE(l."DT_EMISION", r.fecha), l."VL_TOTAL", l."VL_SALDO", 0, 0, l."VL_SALDO", l."VL_SALDO"
        FROM unidades_recibos l JOIN unidades_recibo r ON r."idRecibo" = l."ID_RECIBO"
        WHERE l."CD_CBTE_CONCEPTO" = 'PC' AND l."VL_ACUENTA" <> 0 AND l."VL_SALDO" <> 0 AND NOT l."LG_ANULADO" AND NOT r.anulado
          AND l."CD_CONSORCIO" = CbtesUnidadesParaCobranza.idConsorcio
          AND (COALESCE(CbtesUnidadesParaCobranza.idUnidad, '') IN ('', '00-000') OR l."ID_UNIDAD" = CbtesUnidadesParaCobranza.idUnidad)
    ) t ORDER BY 5, 6, 1, 3
$$;

-- A collection movement is multiple when it made receipts for more than one unit.
CREATE OR REPLACE FUNCTION es_cobranza_multiple(movimiento integer)
RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT count(*) > 1 FROM unidades_recibo r WHERE r."idMovimiento" = es_cobranza_multiple.movimiento
$$;

-- Units that owe at least minimo_deuda (and something) in at least periodos_deuda periods.
CREATE OR REPLACE FUNCTION listado_morosos(id_consorcio integer, id_unidad text, periodos_deuda integer, minimo_deuda numeric)
RETURNS TABLE ("IdConsorcio" integer, "NombreConsorcio" text, "IdUnidad" text, "NombreUnidad" text, "Saldo" numeric) LANGUAGE sql STABLE AS $$
    SELECT co."CD_CONSORCIO", co."DS_CONSORCIO_NOMBRE", u."ID_UNIDAD", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE"), sum(p.saldo)
    FROM pendientes_unidades(CASE WHEN listado_morosos.id_consorcio > 0 THEN listado_morosos.id_consorcio END) p
    JOIN unidades u ON u."ID_UNIDAD" = p.id_unidad
    JOIN consorcios co ON co."CD_CONSORCIO" = u."CD_CONSORCIO"
    WHERE COALESCE(listado_morosos.id_unidad, '') IN ('', '00-000') OR u."ID_UNIDAD" = listado_morosos.id_unidad
    GROUP BY co."CD_CONSORCIO", co."DS_CONSORCIO_NOMBRE", u."ID_UNIDAD"
    HAVING sum(p.saldo) > 0 AND sum(p.saldo) >= listado_morosos.minimo_deuda
       AND count(DISTINCT p.id_periodo) FILTER (WHERE p.saldo > 0) >= listado_morosos.periodos_deuda
    ORDER BY 1, 3
$$;

-- The lines of the given receipts.
CREATE OR REPLACE FUNCTION rep_recibos_unidad(idRecibos integer[])
RETURNS TABLE ("IdRecibo" integer, "IdUnidad" text, "NombreUnidad" text, "Fecha" timestamp, "Concepto" text, "Importe" numeric) LANGUAGE sql STABLE AS $$
    SELECT r."idRecibo", r."idUnidad", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE"), r.fecha,
           concat(CASE WHEN l."CD_CBTE_CONCEPTO" = 'PC' THEN 'Pago a cuenta' ELSE COALESCE(c."DS_CBTE_DETALLE", l."CD_CBTE_CONCEPTO") END, ' ', l."ID_PERIODO_CONSORCIO"),
           COALESCE(l."VL_TOTAL", 0)
    FROM unidades_recibo r
    JOIN unidades_recibos l ON l."ID_RECIBO" = r."idRecibo"
    LEFT JOIN unidades_cbtes c ON c."ID_CBTE" = l."idCbte"
    LEFT JOIN unidades u ON u."ID_UNIDAD" = r."idUnidad"
    WHERE r."idRecibo" = ANY (rep_recibos_unidad.idRecibos)
    ORDER BY r."idRecibo", l."noLinea"
$$;

-- The consorcio's receipts collected in the period (one cursor).
CREATE OR REPLACE FUNCTION rep_recibos_unidad_periodo_ref(id_consorcio integer, periodo text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    recibos refcursor;
BEGIN
    OPEN recibos FOR
        SELECT r."idRecibo", r."idUnidad", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE") AS "nombreUnidad",
               r.fecha, r.total, r."aCuenta", r."idMovimiento"
        FROM unidades_recibo r LEFT JOIN unidades u ON u."ID_UNIDAD" = r."idUnidad"
        WHERE r."idConsorcio" = rep_recibos_unidad_periodo_ref.id_consorcio AND NOT r.anulado
          AND EXISTS (SELECT 1 FROM unidades_recibos l WHERE l."ID_RECIBO" = r."idRecibo" AND l."ID_PERIODO_CAJA" = rep_recibos_unidad_periodo_ref.periodo)
        ORDER BY r."idUnidad", r."idRecibo";
    RETURN NEXT recibos;
END
$$;

-- Pre-printed receipts: every unit of the consorcio with what it owes up to the period.
CREATE OR REPLACE FUNCTION rep_recibos_preimpresos(consorcio integer, periodo text)
RETURNS TABLE ("ID_UNIDAD" text, "NombreUnidad" text, "Propietario" text, "Importe" numeric) LANGUAGE sql STABLE AS $$
    SELECT u."ID_UNIDAD", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA"), u."DS_LIQUIDACION_NOMBRE",
           COALESCE((SELECT sum(p.saldo) FROM pendientes_unidades(rep_recibos_preimpresos.consorcio) p
                     WHERE p.id_unidad = u."ID_UNIDAD" AND p.id_periodo <= rep_recibos_preimpresos.periodo), 0)
    FROM unidades u WHERE u."CD_CONSORCIO" = rep_recibos_preimpresos.consorcio
    ORDER BY u."ID_UNIDAD"
$$;

-- Receipts of the consorcio (or of one unit) between two dates (the whole day of hasta).
CREATE OR REPLACE FUNCTION consulta_recibos_unidad(id_consorcio integer, id_unidad text, desde timestamp, hasta timestamp, mostrar_anulados boolean)
RETURNS TABLE ("idRecibo" integer, "idUnidad" text, "nombreUnidad" text, fecha timestamp, total numeric, "aCuenta" numeric, "idMovimiento" integer, anulado boolean)
LANGUAGE sql STABLE AS $$
    SELECT r."idRecibo", r."idUnidad", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE"),
           r.fecha, r.total, r."aCuenta", r."idMovimiento", r.anulado
    FROM unidades_recibo r LEFT JOIN unidades u ON u."ID_UNIDAD" = r."idUnidad"
    WHERE r."idConsorcio" = consulta_recibos_unidad.id_consorcio
      AND (COALESCE(consulta_recibos_unidad.id_unidad, '') IN ('', '00-000') OR r."idUnidad" = consulta_recibos_unidad.id_unidad)
      AND r.fecha >= consulta_recibos_unidad.desde AND r.fecha < date_trunc('day', consulta_recibos_unidad.hasta) + interval '1 day'
      AND (consulta_recibos_unidad.mostrar_anulados OR NOT r.anulado)
    ORDER BY r.fecha, r."idRecibo"
$$;

-- Interest to charge in the consorcio's current period: the units' overdue vouchers (Tipo 0: earlier
-- periods; with segundo, the second due date, the current period's too) with the interest at the
-- rate (segundo: the consorcio's second rate; otherwise the unit's PC_DOMINIO or the consorcio's
-- rate), and their payments on account still to apply (Tipo 1, credits), which count in the unit's
-- balance. No table holds water consumption, so the *_AGUA columns are 0.
CREATE OR REPLACE FUNCTION unidades_cbtes_recibos_interes(consorcio integer, segundo boolean)
RETURNS TABLE ("ID" integer, "ID_UNIDAD" text, "NO_UNIDAD" text, "EMAIL" text, "ID_PERIODO" text, "Tipo" integer, "VL_SALDO" numeric, "Intereses" numeric,
               "Interes" numeric, "Porcentaje" numeric, "SALDO_AGUA" numeric, "INTERESES_AGUA" numeric, "AJUSTE_AGUA" numeric) LANGUAGE sql STABLE AS $$
    WITH base AS (
        SELECT u."ID_UNIDAD" AS unidad, u."NO_UNIDAD" AS numero, u."DS_PROPIETARIO_MAIL" AS email, p.periodo,
               CASE WHEN unidades_cbtes_recibos_interes.segundo THEN co."PC_INTERES_2" ELSE COALESCE(u."PC_DOMINIO", co."PC_INTERES") END AS tasa
        FROM unidades u JOIN consorcios co ON co."CD_CONSORCIO" = u."CD_CONSORCIO"
        JOIN periodos p ON p."idConsorcio" = co."CD_CONSORCIO" AND p."enCurso"
        WHERE u."CD_CONSORCIO" = unidades_cbtes_recibos_interes.consorcio
    )
    SELECT * FROM (
        SELECT c."ID_CBTE", b.unidad, b.numero, b.email, c."ID_PERIODO", 0, c."VL_SALDO",
               (SELECT sum(i.saldo) FROM intereses i WHERE i."idCbte" = c."ID_CBTE"),
               CASE WHEN c."VL_SALDO" > 0 THEN round(c."VL_SALDO" * b.tasa / 100, 2) ELSE 0 END, b.tasa, 0::numeric, 0::numeric, 0::numeric
        FROM base b JOIN unidades_cbtes c ON c."ID_UNIDAD" = b.unidad
        WHERE NOT c."LG_ANULADO" AND c."VL_SALDO" <> 0
          AND (c."ID_PERIODO" < b.periodo OR (unidades_cbtes_recibos_interes.segundo AND c."ID_PERIODO" = b.periodo))
        UNION ALL
        SELECT l."ID_RECIBO", b.unidad, b.numero, b.email, l."ID_PERIODO_CAJA", 1, l."VL_SALDO", 0, 0, b.tasa, 0, 0, 0
        FROM base b JOIN unidades_recibos l ON l."ID_UNIDAD" = b.unidad
        JOIN unidades_recibo r ON r."idRecibo" = l."ID_RECIBO"
        WHERE l."CD_CBTE_CONCEPTO" = 'PC' AND l."VL_ACUENTA" <> 0 AND l."VL_SALDO" <> 0 AND NOT l."LG_ANULADO" AND NOT r.anulado
    ) t ORDER BY 2, 6, 5, 1
$$;

-- Receipts of the consorcio with lines in the period, with their movement; one user's only when
-- usuario > 0; annulled ones only when asked.
CREATE OR REPLACE FUNCTION reporte_cobranzas(consorcio integer, periodo text, usuario integer, mostrar_anulados boolean)
RETURNS TABLE ("Id" integer, "IdMovimiento" integer, "IdRecibo" integer, "IdConsorcio" integer, "NombreConsorcio" text, "IdUnidad" text, "NombreUnidad" text,
               "Tipo" integer, "Fecha" timestamp, "FechaRecibo" timestamp, "FechaMovimiento" timestamp, "FechaAlta" timestamp, "Descripcion" text,
               "PeriodoCaja" text, "Importe" numeric, "Total" numeric, "Anulado" boolean, "IdCaja" integer, "IdUsuario" integer, "NombreUsuario" text,
               "TipoDoc" integer, "IdDoc" integer) LANGUAGE sql STABLE AS $$
    SELECT r."idRecibo", m.id, r."idRecibo", r."idConsorcio", co."DS_CONSORCIO_NOMBRE", r."idUnidad",
           concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE"),
           m.tipo, r.fecha, r.fecha, m.fecha, m."fechaAlta", m.descripcion, m."idPeriodoCaja", r.total, m.total,
           r.anulado OR m.anulado, m."idCaja", m."idUsuario", us."CD_USUARIO", m."tipoDoc", m."idDoc"
    FROM unidades_recibo r
    JOIN movimientos m ON m.id = r."idMovimiento"
    LEFT JOIN consorcios co ON co."CD_CONSORCIO" = r."idConsorcio"
    LEFT JOIN unidades u ON u."ID_UNIDAD" = r."idUnidad"
    LEFT JOIN usuarios us ON us."ID_USUARIO" = m."idUsuario"
    WHERE r."idConsorcio" = reporte_cobranzas.consorcio
      AND EXISTS (SELECT 1 FROM unidades_recibos l WHERE l."ID_RECIBO" = r."idRecibo" AND l."ID_PERIODO_CAJA" = reporte_cobranzas.periodo)
      AND (reporte_cobranzas.usuario <= 0 OR m."idUsuario" = reporte_cobranzas.usuario)
      AND (reporte_cobranzas.mostrar_anulados OR NOT (r.anulado OR m.anulado))
    ORDER BY r.fecha, r."idRecibo"
$$;

-- The period's expenses of the consorcio spread among its units: each concept's amount
-- (liquida_grupo_periodos.VL_LIQUIDA) times the unit's share of it (liquida_grupo_unidades.PC_GRUPO
-- percent); one row per unit, expensa being its total.
CREATE OR REPLACE FUNCTION distribucion_expensas(consorcio integer, periodo text)
RETURNS TABLE (id_unidad text, expensa numeric) LANGUAGE sql STABLE AS $$
    SELECT g."ID_UNIDAD", round(sum(COALESCE(l."VL_LIQUIDA", 0) * g."PC_GRUPO" / 100), 2)
    FROM liquida_grupo_periodos l
    JOIN liquida_grupo_unidades g ON g."CD_CONSORCIO" = l."CD_CONSORCIO" AND g."ID_CONCEPTO" = l.id_concepto
    WHERE l."CD_CONSORCIO" = distribucion_expensas.consorcio AND l."ID_PERIODO" = distribucion_expensas.periodo
    GROUP BY g."ID_UNIDAD"
    ORDER BY g."ID_UNIDAD"
$$;

-- The distribution sheet of a period, as the result sets DistribucionExpensas reads, in order:
-- 1 the period's generated expenses by unit and concept; 2 the groups; 3 the concepts; 4 one line
-- per unit (opening balance, other debits and credits of the period, interest reaching it);
-- 5 the period's collections by unit, movement and group; 6 the units' shares of the concepts;
-- 7 the period; 8 the consorcio's configuration; 9 the rounding of each unit in the period.
-- Collections without a concept of a group go to the principal group.
CREATE OR REPLACE FUNCTION reporte_distribucion_refcursor(id_consorcio integer, id_periodo text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    cbtes refcursor; grupos refcursor; conceptos refcursor; lineas refcursor; movs refcursor;
    lgu refcursor; periodo_cur refcursor; config refcursor; redondeos refcursor;
    grupo_principal integer := (SELECT g.id FROM liquida_grupos g WHERE g."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio AND NOT g."LG_ANULADO"
                          ORDER BY g.principal IS TRUE DESC, g."NO_ORDEN", g.id LIMIT 1);
BEGIN
    OPEN cbtes FOR
        SELECT c."ID_UNIDAD", c."ID_PERIODO", COALESCE(c."idConcepto", 0) AS "idConcepto", 'LI' AS "idTipoComprob", cf.codigo AS "CODSEC5",
               sum(c."VL_TOTAL") AS "VL_TOTAL", sum(c."VL_TOTAL") AS "VL_EFECTIVO_RECIBO"
        FROM unidades_cbtes c LEFT JOIN conceptosfacturacion cf ON cf.id = c."idConcepto"
        WHERE c."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio AND c."ID_PERIODO" = reporte_distribucion_refcursor.id_periodo
          AND c."TP_INGRESO" = 'A' AND NOT c."LG_ANULADO"
        GROUP BY c."ID_UNIDAD", c."ID_PERIODO", c."idConcepto", cf.codigo
        ORDER BY 1, 3;
    RETURN NEXT cbtes;
    OPEN grupos FOR
        SELECT g.id AS "ID", g."DS_LIQUIDA_GRUPO" AS "Nombre", true AS "Activo"
        FROM liquida_grupos g WHERE g."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio AND NOT g."LG_ANULADO"
        ORDER BY g."NO_ORDEN", g.id;
    RETURN NEXT grupos;
    OPEN conceptos FOR
        SELECT cf.id AS "ID", cf.nombre AS "Nombre", true AS "Activo"
        FROM conceptosfacturacion cf WHERE cf.idconsorcio = reporte_distribucion_refcursor.id_consorcio AND cf.anulado IS NOT TRUE
        ORDER BY cf.orden, cf.id;
    RETURN NEXT conceptos;
    OPEN lineas FOR
        SELECT u."ID_UNIDAD" AS "idUnidad", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE") AS "nombreUnidad",
               COALESCE((SELECT sum(c."VL_TOTAL") FROM unidades_cbtes c WHERE c."ID_UNIDAD" = u."ID_UNIDAD" AND NOT c."LG_ANULADO" AND c."ID_PERIODO" < reporte_distribucion_refcursor.id_periodo), 0)
             + COALESCE((SELECT sum(i.interes) FROM intereses i WHERE i."idUnidad" = u."ID_UNIDAD" AND i."alPeriodo" < reporte_distribucion_refcursor.id_periodo), 0)
             - COALESCE((SELECT sum(d.importe) FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
                         WHERE d."idUnidad" = u."ID_UNIDAD" AND d."idConsorcio" = u."CD_CONSORCIO" AND d."idRecibo" > 0 AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)
                           AND d."idPeriodo" < reporte_distribucion_refcursor.id_periodo), 0) AS "saldoApertura",
               COALESCE((SELECT sum(c."VL_TOTAL") FROM unidades_cbtes c WHERE c."ID_UNIDAD" = u."ID_UNIDAD" AND NOT c."LG_ANULADO" AND c."ID_PERIODO" = reporte_distribucion_refcursor.id_periodo
                           AND c."TP_INGRESO" IS DISTINCT FROM 'A' AND c."VL_TOTAL" > 0), 0) AS debitos,
               COALESCE((SELECT sum(c."VL_TOTAL") FROM unidades_cbtes c WHERE c."ID_UNIDAD" = u."ID_UNIDAD" AND NOT c."LG_ANULADO" AND c."ID_PERIODO" = reporte_distribucion_refcursor.id_periodo
                           AND c."TP_INGRESO" IS DISTINCT FROM 'A' AND c."VL_TOTAL" < 0), 0) AS creditos,
               COALESCE((SELECT sum(i.interes) FROM intereses i WHERE i."idUnidad" = u."ID_UNIDAD" AND i."alPeriodo" = reporte_distribucion_refcursor.id_periodo), 0) AS "interesesPeriodo"
        FROM unidades u WHERE u."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio
        ORDER BY u."ID_UNIDAD";
    RETURN NEXT lineas;
    OPEN movs FOR
        SELECT d."idUnidad", d."idMovimiento", d."idCbteDetalle", d."idRecibo", d."idConcepto",
               COALESCE(NULLIF(cf.idgrupo, 0), grupo_principal) AS "idGrupo", sum(d.importe) AS "sumaImporte"
        FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
        LEFT JOIN conceptosfacturacion cf ON cf.id = d."idConcepto"
        WHERE d."idConsorcio" = reporte_distribucion_refcursor.id_consorcio AND d."idPeriodo" = reporte_distribucion_refcursor.id_periodo
          AND d."idRecibo" > 0 AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)
        GROUP BY 1, 2, 3, 4, 5, 6
        ORDER BY 1, 2;
    RETURN NEXT movs;
    OPEN lgu FOR
        SELECT * FROM liquida_grupo_unidades g WHERE g."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio ORDER BY g."ID_CONCEPTO", g."ID_UNIDAD";
    RETURN NEXT lgu;
    OPEN periodo_cur FOR
        SELECT * FROM periodos p WHERE p."idConsorcio" = reporte_distribucion_refcursor.id_consorcio AND p.periodo = reporte_distribucion_refcursor.id_periodo;
    RETURN NEXT periodo_cur;
    OPEN config FOR
        SELECT * FROM consorcios_config c WHERE c.id_consorcio = reporte_distribucion_refcursor.id_consorcio;
    RETURN NEXT config;
    OPEN redondeos FOR
        SELECT u."ID_UNIDAD",
               COALESCE((SELECT sum(c."VL_TOTAL") FROM unidades_cbtes c WHERE c."ID_UNIDAD" = u."ID_UNIDAD" AND NOT c."LG_ANULADO"
                           AND c."ID_PERIODO" = reporte_distribucion_refcursor.id_periodo AND c."TP_INGRESO" = 'R'), 0) AS redondeo
        FROM unidades u WHERE u."CD_CONSORCIO" = reporte_distribucion_refcursor.id_consorcio
        ORDER BY u."ID_UNIDAD";
    RETURN NEXT redondeos;
END
$$;

-- The expenses generated (concept lines with an amount) of the consorcio in the period (the
-- current one when not given), of one concept when id_concepto > 0, with the amount of the same
-- concept in the previous period.
CREATE OR REPLACE FUNCTION obtener_expensas_generadas(id_consorcio integer, id_concepto integer, id_periodo text)
RETURNS TABLE ("IdConsorcio" integer, "NombreConsorcio" text, "IdGrupo" integer, "NombreGrupo" text, "IdConcepto" integer, "NombreConcepto" text,
               "IdPeriodo" text, "Emision" timestamp, "Vencimiento" timestamp, "Vencimiento2" timestamp, "MontoAnterior" numeric, "Monto" numeric)
LANGUAGE sql STABLE AS $$
    SELECT l."CD_CONSORCIO", l."CD_CONSORCIO" || '-' || co."DS_CONSORCIO_NOMBRE", l."CD_LIQUIDA_GRUPO", g."DS_LIQUIDA_GRUPO", l.id_concepto, cf.nombre,
           l."ID_PERIODO", l."DT_EMISION", l."DT_VENCE", l.vencimiento2,
           COALESCE((SELECT sum(a."VL_LIQUIDA") FROM liquida_grupo_periodos a
                     WHERE a."CD_CONSORCIO" = l."CD_CONSORCIO" AND a.id_concepto = l.id_concepto
                       AND a."ID_PERIODO" = to_char(to_date(l."ID_PERIODO" || '-01', 'YYYY-MM-DD') - interval '1 month', 'YYYY-MM')), 0),
           l."VL_LIQUIDA"
    FROM liquida_grupo_periodos l
    JOIN consorcios co ON co."CD_CONSORCIO" = l."CD_CONSORCIO"
    LEFT JOIN liquida_grupos g ON g.id = l."CD_LIQUIDA_GRUPO"
    LEFT JOIN conceptosfacturacion cf ON cf.id = l.id_concepto
    WHERE l."CD_CONSORCIO" = obtener_expensas_generadas.id_consorcio AND l."VL_LIQUIDA" > 0
      AND (obtener_expensas_generadas.id_concepto <= 0 OR l.id_concepto = obtener_expensas_generadas.id_concepto)
      AND l."ID_PERIODO" = COALESCE(NULLIF(obtener_expensas_generadas.id_periodo, ''),
                                    (SELECT p.periodo FROM periodos p WHERE p."idConsorcio" = l."CD_CONSORCIO" AND p."enCurso" LIMIT 1))
    ORDER BY cf.orden, l.id_concepto
$$;

-- Spreads an amount of an account among the consorcios in proportion to what each one spent on
-- that account (its suppliers' voucher lines issued between the two dates).
CREATE OR REPLACE FUNCTION prorrateo_gastos_edis(monto numeric, cuenta integer, desde timestamp, hasta timestamp)
RETURNS TABLE ("IdConsorcio" integer, "NombreConsorcio" text, "Porcentaje" numeric, "Importe" numeric) LANGUAGE sql STABLE AS $$
    WITH gasto AS (
        SELECT d."CD_CONSORCIO" AS consorcio, sum(d."VL_IMPORTE") AS importe
        FROM proveed_cbtes_detalle d JOIN proveed_cbtes c ON c."ID_CBTE" = d."ID_CBTE"
        WHERE d."CD_LIQUIDA_SUBRUBRO" = prorrateo_gastos_edis.cuenta AND NOT d.anulado AND NOT c."LG_ANULADO"
          AND d.emision >= prorrateo_gastos_edis.desde AND d.emision < date_trunc('day', prorrateo_gastos_edis.hasta) + interval '1 day'
        GROUP BY d."CD_CONSORCIO"
    )
    SELECT co."CD_CONSORCIO", co."DS_CONSORCIO_NOMBRE", round(g.importe * 100 / t.total, 4), round(prorrateo_gastos_edis.monto * g.importe / t.total, 2)
    FROM gasto g JOIN consorcios co ON co."CD_CONSORCIO" = g.consorcio,
         (SELECT sum(importe) AS total FROM gasto) t
    WHERE t.total <> 0
    ORDER BY 1
$$;

-- What each unit owes (every consorcio).
CREATE OR REPLACE FUNCTION select_totales_unidades()
RETURNS TABLE ("ID_UNIDAD" text, "CD_CONSORCIO" integer, "totalSumado" numeric) LANGUAGE sql STABLE AS $$
    SELECT p.id_unidad, p.cd_consorcio, sum(p.saldo) FROM pendientes_unidades(NULL) p GROUP BY 1, 2 ORDER BY 2, 1
$$;

-- What each unit of the given consorcios owes (one cursor), with its name and owner's mail.
CREATE OR REPLACE FUNCTION select_totales_unidades_ref(ids_edis integer[])
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    totales refcursor;
BEGIN
    OPEN totales FOR
        SELECT u."ID_UNIDAD", u."CD_CONSORCIO", concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA", ', ', u."DS_LIQUIDACION_NOMBRE") AS "NombreUnidad",
               u."DS_PROPIETARIO_MAIL" AS "EMAIL", COALESCE(sum(p.saldo), 0) AS "totalSumado"
        FROM unidades u LEFT JOIN pendientes_unidades(NULL) p ON p.id_unidad = u."ID_UNIDAD"
        WHERE u."CD_CONSORCIO" = ANY (select_totales_unidades_ref.ids_edis)
        GROUP BY u."ID_UNIDAD"
        ORDER BY u."CD_CONSORCIO", u."ID_UNIDAD";
    RETURN NEXT totales;
END
$$;

-- {saldo, gastos pagados, gastos devengados} of the consorcio: the cash balance at the end of the
-- period (its movement lines up to it, income less expenses), the expenses paid in the period and
-- its suppliers' voucher lines of the period.
CREATE OR REPLACE FUNCTION saldo_gastos_devengados_consorcio(id_consorcio integer, id_periodo text)
RETURNS numeric[] LANGUAGE sql STABLE AS $$
    SELECT ARRAY[
        COALESCE((SELECT sum(CASE WHEN m.tipo = 1 THEN -d.importe ELSE d.importe END) FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
                  WHERE d."idConsorcio" = saldo_gastos_devengados_consorcio.id_consorcio AND d."idPeriodo" <= saldo_gastos_devengados_consorcio.id_periodo
                    AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)), 0),
        COALESCE((SELECT sum(d.importe) FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
                  WHERE d."idConsorcio" = saldo_gastos_devengados_consorcio.id_consorcio AND d."idPeriodo" = saldo_gastos_devengados_consorcio.id_periodo
                    AND m.tipo = 1 AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)), 0),
        COALESCE((SELECT sum(d."VL_IMPORTE") FROM proveed_cbtes_detalle d JOIN proveed_cbtes c ON c."ID_CBTE" = d."ID_CBTE"
                  WHERE d."CD_CONSORCIO" = saldo_gastos_devengados_consorcio.id_consorcio AND d."DS_PERIODO" = saldo_gastos_devengados_consorcio.id_periodo
                    AND NOT d.anulado AND NOT c."LG_ANULADO"), 0)]
$$;

-- Per group of the consorcio in the period: the balance it opened with (the closing of the last
-- period before it in saldos_grupos), what came in and what went out. The rule is the one of
-- CargarLiquidacionFinanciera: each income or expense line of the period (not voided, not a
-- counter-movement) counts once, through its split saved in movimientos_por_grupo if it has one;
-- else an expense line paying a supplier voucher line split among groups goes in the voucher's
-- proportion (the rounding to its first group); else an income line goes to its concept's group;
-- else the line goes to the principal group (the one flagged, or else the first active one).
CREATE OR REPLACE FUNCTION entradas_salidas_grupos_periodo(id_consorcio integer, id_periodo text)
RETURNS TABLE (id integer, saldo_inicial numeric, entradas numeric, salidas numeric) LANGUAGE sql STABLE AS $$
    WITH g AS (
        SELECT g.id, g."LG_ANULADO" AS anulado, g.principal IS TRUE AS principal, g."NO_ORDEN" AS orden
        FROM liquida_grupos g WHERE g."CD_CONSORCIO" = entradas_salidas_grupos_periodo.id_consorcio
    ), principal AS (
        SELECT g.id FROM g WHERE NOT g.anulado ORDER BY g.principal DESC, g.orden, g.id LIMIT 1
    ), det AS (
        SELECT d."idMovimiento", d."nroLinea", d.importe, d."idConcepto", d."idCbteDetalle", d."noLineaDetalle", m.tipo
        FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
        WHERE d."idConsorcio" = entradas_salidas_grupos_periodo.id_consorcio AND d."idPeriodo" = entradas_salidas_grupos_periodo.id_periodo
          AND m.tipo IN (0, 1) AND d.importe <> 0 AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)
    ), propio AS (
        SELECT det."idMovimiento", det."nroLinea", det.tipo, x."idGrupo", x.importe
        FROM det JOIN movimientos_por_grupo x ON x."idConsorcio" = entradas_salidas_grupos_periodo.id_consorcio
         AND x."idPeriodo" = entradas_salidas_grupos_periodo.id_periodo AND x.tipo = det.tipo
         AND x."idMovimiento" = det."idMovimiento" AND x."nroLinea" = det."nroLinea"
    ), cbte AS (
        SELECT det."idMovimiento", det."nroLinea", det.importe, x."idGrupo", sum(x.importe) OVER l AS total,
               round(det.importe * x.importe / NULLIF(sum(x.importe) OVER l, 0), 2) AS parte,
               row_number() OVER (l ORDER BY x."idGrupo") AS n
        FROM det JOIN movimientos_por_grupo x ON x."idConsorcio" = entradas_salidas_grupos_periodo.id_consorcio AND x.tipo = 3
         AND x."idMovimiento" = det."idCbteDetalle" AND x."nroLinea" = det."noLineaDetalle" AND x.importe <> 0
        WHERE det.tipo = 1 AND det."idCbteDetalle" > 0
          AND NOT EXISTS (SELECT 1 FROM propio p WHERE p."idMovimiento" = det."idMovimiento" AND p."nroLinea" = det."nroLinea")
        WINDOW l AS (PARTITION BY det."idMovimiento", det."nroLinea")
    ), reparto AS (
        SELECT p."idGrupo" AS grupo, p.tipo, p.importe FROM propio p
        UNION ALL
        SELECT c."idGrupo", 1, c.parte + CASE WHEN c.n = 1 THEN c.importe - sum(c.parte) OVER (PARTITION BY c."idMovimiento", c."nroLinea") ELSE 0 END
        FROM cbte c WHERE c.total <> 0
        UNION ALL
        SELECT COALESCE((SELECT cf.idgrupo FROM conceptosfacturacion cf JOIN g ON g.id = cf.idgrupo AND NOT g.anulado
                         WHERE det.tipo = 0 AND cf.id = det."idConcepto" AND cf.idconsorcio IN (entradas_salidas_grupos_periodo.id_consorcio, -1)),
                        (SELECT principal.id FROM principal)), det.tipo, det.importe
        FROM det
        WHERE NOT EXISTS (SELECT 1 FROM propio p WHERE p."idMovimiento" = det."idMovimiento" AND p."nroLinea" = det."nroLinea")
          AND NOT EXISTS (SELECT 1 FROM cbte c WHERE c."idMovimiento" = det."idMovimiento" AND c."nroLinea" = det."nroLinea" AND c.total <> 0)
    )
    SELECT g.id,
           COALESCE((SELECT s."saldoInicio" + COALESCE(s.entradas, 0) - COALESCE(s.salidas, 0) FROM saldos_grupos s
                     WHERE s."idConsorcio" = entradas_salidas_grupos_periodo.id_consorcio AND s."idGrupo" = g.id
                       AND s."idPeriodo" < entradas_salidas_grupos_periodo.id_periodo
                     ORDER BY s."idPeriodo" DESC LIMIT 1), 0),
           COALESCE((SELECT sum(r.importe) FROM reparto r WHERE r.grupo = g.id AND r.tipo = 0), 0),
           COALESCE((SELECT sum(r.importe) FROM reparto r WHERE r.grupo = g.id AND r.tipo = 1), 0)
    FROM g ORDER BY g.id
$$;

-- Unidentified bank credits (lines of income movements booked to consorcio -2) not yet applied,
-- which a collection can take.
CREATE OR REPLACE FUNCTION movimientos_bancarios_sin_identificar_cobranzas()
RETURNS TABLE ("Id" integer, "Fecha" timestamp, "Descripcion" text, "Importe" numeric) LANGUAGE sql STABLE AS $$
    SELECT d."idMovimiento", m.fecha, COALESCE(NULLIF(d.descripcion, ''), m.descripcion), d.importe
    FROM movimientos_detalle d JOIN movimientos m ON m.id = d."idMovimiento"
    WHERE d."idConsorcio" = -2 AND m.tipo = 0 AND d.anulado IS NOT TRUE AND NOT movimiento_anulado(m)
    ORDER BY m.fecha, d."idMovimiento", d."nroLinea"
$$;
