-- Stored functions of users, periods, suppliers and the desktop.
-- Conventions of the data (see the service code):
--   usuarios.nivel: 1 supplier, 2 unit owner (web user), 5 developer, 6 administrator; users of
--   idAdministracion -1 and developers are the special users every administration sees.
--   periodos.periodo is "yyyy-MM"; one row per building is enCurso. Closing a period stores the
--   balance of each settlement group under the closed period (saldos_grupos) and opens the next.
--   movimientos_por_grupo.tipo: 0 income, 1 expense, 3 supplier voucher line.
--   Supplier vouchers (proveed_cbtes, lines in proveed_cbtes_detalle) owe VL_SALDO per line; a credit
--   note line has a negative saldo. A payment on account (proveed_opago tipo 2) keeps its unused
--   credit as a negative aCuenta. proveed.CD_PROVEED_ESTADO 'A' is a supplier taken off ('V' active).
--   Cheques in the portfolio are caja_valores CD_VALOR 'CH' in state 'P'. Incident lines in
--   state 1 or 2 are in progress.
-- Functions read by Npgsql as one composite column return a refcursor over ROW(...)::type, so the
-- column keeps the type (a set of a composite type would be expanded into its fields); the types
-- are mapped in Modelo (fields named as the member names in snake case). They are created once, in
-- the schema public that every tenant shares, so Npgsql finds each name once.

DO $$
BEGIN
    CREATE TYPE public.tadministracion AS (id integer, nombre text, nombre_db text);
EXCEPTION WHEN duplicate_object OR unique_violation THEN NULL;
END $$;

DO $$
BEGIN
    CREATE TYPE public.tcomboitem AS (id integer, nombre text, activo boolean);
EXCEPTION WHEN duplicate_object OR unique_violation THEN NULL;
END $$;

-- ------------------------------------------------------------------ users and administrations

-- Records the user's activity now; false when there is no such user.
CREATE OR REPLACE FUNCTION actualizar_ultima_actividad(usuario integer)
RETURNS boolean LANGUAGE sql AS $$
    WITH u AS (UPDATE usuarios SET ultima_actividad = localtimestamp, online = true
               WHERE "ID_USUARIO" = usuario RETURNING 1)
    SELECT EXISTS (SELECT 1 FROM u);
$$;

-- The administrations, by name, as one tadministracion column.
CREATE OR REPLACE FUNCTION listado_administraciones()
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c refcursor;
BEGIN
    OPEN c FOR SELECT ROW(a.id, a.nombre, a."nombreDb")::public.tadministracion FROM administraciones a ORDER BY a.nombre;
    RETURN NEXT c;
END $$;

-- The administrations for a combo, as one tcomboitem column.
CREATE OR REPLACE FUNCTION administraciones_combo()
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c refcursor;
BEGIN
    OPEN c FOR SELECT ROW(a.id, a.nombre, a.activa)::public.tcomboitem FROM administraciones a ORDER BY a.nombre;
    RETURN NEXT c;
END $$;

-- The user, then its boxes, then its desktop configuration.
CREATE OR REPLACE FUNCTION cargar_usuario_por_id(_id_usuario integer)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    u refcursor;
    c refcursor;
    e refcursor;
BEGIN
    OPEN u FOR SELECT * FROM usuarios WHERE "ID_USUARIO" = _id_usuario;
    RETURN NEXT u;
    OPEN c FOR SELECT * FROM usuarios_caja WHERE "ID_USUARIO" = _id_usuario ORDER BY "ID";
    RETURN NEXT c;
    OPEN e FOR SELECT * FROM configuracion_escritorio WHERE id_usuario = _id_usuario ORDER BY columna, id;
    RETURN NEXT e;
END $$;

-- As cargar_usuario_por_id, for the user of that login name.
CREATE OR REPLACE FUNCTION cargar_usuario_por_nombre(_nombre_usuario text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY SELECT * FROM cargar_usuario_por_id((SELECT "ID_USUARIO" FROM usuarios WHERE "CD_USUARIO" = _nombre_usuario LIMIT 1));
END $$;

-- Only the user of that login name.
CREATE OR REPLACE FUNCTION cargar_usuario_por_nombre_solo(_nombre_usuario text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    u refcursor;
BEGIN
    OPEN u FOR SELECT * FROM usuarios WHERE "CD_USUARIO" = _nombre_usuario;
    RETURN NEXT u;
END $$;

-- Users of the administration; tipo (nivel) <= 0 and id_consorcio < 0 do not filter.
CREATE OR REPLACE FUNCTION listado_usuarios(_admin integer, tipo integer, id_consorcio integer)
RETURNS TABLE ("ID_USUARIO" integer, "CD_USUARIO" text, "DS_USUARIO" text, "Tipo" integer)
LANGUAGE sql STABLE AS $$
    SELECT u."ID_USUARIO", u."CD_USUARIO", u."DS_USUARIO", u.nivel::integer
    FROM usuarios u
    WHERE u."idAdministracion" = _admin
      AND (tipo <= 0 OR u.nivel = tipo)
      AND (id_consorcio < 0 OR u."idConsorcio" = id_consorcio)
    ORDER BY u."DS_USUARIO";
$$;

-- One web user per unit of the building (not "PT" units), named as GenerarUsuariosAcceso names it
-- (administration_building_unit_first word of the owner's name); Pass tells whether that user
-- exists already (id_usuario is then its id), pisar starts false.
CREATE OR REPLACE FUNCTION ObtenerUsuariosWeb(id_consorcio integer)
RETURNS TABLE (id_unidad text, "Nombre" text, "Pass" boolean, pisar boolean, mail text, nombre_destinatario text, id_usuario integer)
LANGUAGE sql STABLE AS $$
    SELECT n."ID_UNIDAD", n.nombre, us."ID_USUARIO" IS NOT NULL, false, n."DS_PROPIETARIO_MAIL", n."DS_LIQUIDACION_NOMBRE", us."ID_USUARIO"
    FROM (SELECT u.*, regexp_replace(split_part(translate(concat((SELECT a.id FROM administraciones a WHERE a."nombreDb" = current_schema() LIMIT 1),
                                                                 '_', u."CD_CONSORCIO", '_', u."NO_UNIDAD", '_', u."DS_LIQUIDACION_NOMBRE"),
                                                          'áéíóú,./''', 'aeiou'), ' ', 1), '_$', '') AS nombre
          FROM unidades u
          WHERE u."CD_CONSORCIO" = $1 AND u."CD_UNIDAD_TIPO" IS DISTINCT FROM 'PT') n
    LEFT JOIN LATERAL (SELECT x."ID_USUARIO" FROM usuarios x WHERE x."CD_USUARIO" = n.nombre LIMIT 1) us ON true
    ORDER BY n.nombre;
$$;

-- Users of the requester's administration (and the special ones) active in the last ten minutes.
CREATE OR REPLACE FUNCTION seleccionar_usuarios_activos_chat(id_solicita integer)
RETURNS TABLE ("IdUsuario" integer, "Nombre" text, "UltimaActividad" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT u."ID_USUARIO", u."DS_USUARIO", u.ultima_actividad
    FROM usuarios u
    WHERE u.online AND NOT u."LG_ANULADO" AND u."ID_USUARIO" <> id_solicita
      AND u.ultima_actividad >= localtimestamp - interval '10 minutes'
      AND (u."idAdministracion" IN (-1, (SELECT s."idAdministracion" FROM usuarios s WHERE s."ID_USUARIO" = id_solicita)) OR u.nivel = 5)
    ORDER BY u."DS_USUARIO";
$$;

-- Users of the administration associated with the unit.
CREATE OR REPLACE FUNCTION usuarios_asociados_unidad(id_administracion integer, id_unidad text)
RETURNS TABLE ("IdUsuario" integer, "NombreUsuario" text, "IdUnidad" text)
LANGUAGE sql STABLE AS $$
    SELECT u."ID_USUARIO", u."CD_USUARIO", u."idUnidad"
    FROM usuarios u
    WHERE u."idAdministracion" = id_administracion AND u."idUnidad" = id_unidad
    ORDER BY u."CD_USUARIO";
$$;

-- ------------------------------------------------------------------ periods

-- Closes the building's period in course: stores each active settlement group's balance under it
-- (opening, entries and exits as entradas_salidas_grupos_periodo gives them), marks it
-- closed and opens the next month (reopening its row if there is one) with the given next cut.
-- Returns the period opened.
CREATE OR REPLACE FUNCTION cerrar_periodo(id_consorcio integer, id_periodo text, proximo_corte timestamp, id_usuario integer)
RETURNS SETOF periodos LANGUAGE plpgsql AS $$
DECLARE
    actual periodos;
    siguiente text;
    id_nuevo integer;
BEGIN
    SELECT * INTO actual FROM periodos p
    WHERE p."idConsorcio" = id_consorcio AND p.periodo = id_periodo AND p."enCurso" AND NOT p.cerrado
    FOR UPDATE;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'El período % del consorcio % no está en curso', id_periodo, id_consorcio;
    END IF;

    INSERT INTO saldos_grupos AS s ("idConsorcio", "idGrupo", "idPeriodo", "saldoInicio", entradas, salidas)
    SELECT id_consorcio, g.id, id_periodo, e.saldo_inicial, e.entradas, e.salidas
    FROM entradas_salidas_grupos_periodo(id_consorcio, id_periodo) e JOIN liquida_grupos g ON g.id = e.id
    WHERE NOT g."LG_ANULADO"
    ON CONFLICT ("idConsorcio", "idGrupo", "idPeriodo") DO UPDATE
        SET "saldoInicio" = EXCLUDED."saldoInicio", entradas = EXCLUDED.entradas, salidas = EXCLUDED.salidas;

    UPDATE periodos SET cerrado = true, "enCurso" = false, cierre = localtimestamp WHERE id = actual.id;

    siguiente := to_char(to_date(id_periodo || '-01', 'YYYY-MM-DD') + interval '1 month', 'YYYY-MM');
    UPDATE periodos p SET "enCurso" = true, cerrado = false, cierre = NULL, "idUsuario" = id_usuario, "proximoCorte" = proximo_corte
    WHERE p."idConsorcio" = id_consorcio AND p.periodo = siguiente
    RETURNING p.id INTO id_nuevo;
    IF id_nuevo IS NULL THEN
        INSERT INTO periodos ("idConsorcio", periodo, apertura, "enCurso", "idUsuario", vencimiento, interes, "proximoCorte")
        VALUES (id_consorcio, siguiente, localtimestamp, true, id_usuario, proximo_corte,
                (SELECT c."PC_INTERES" FROM consorcios c WHERE c."CD_CONSORCIO" = id_consorcio), proximo_corte)
        RETURNING id INTO id_nuevo;
    END IF;

    RETURN QUERY SELECT * FROM periodos p WHERE p.id = id_nuevo;
END $$;

-- True for a voided movement and for the counter movement of a void (see db/12):
-- balances, totals and collections count neither.
CREATE OR REPLACE FUNCTION movimiento_anulado(m movimientos)
RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT m.anulado OR m."tipoDoc" < 0 OR EXISTS (SELECT 1 FROM anulaciones a WHERE a."idContra" = m.id);
$$;

-- Whether the building's period in course can go back to the previous one: its expenses are not
-- generated and nothing that is not voided was recorded in it (unit vouchers, movement lines).
CREATE OR REPLACE FUNCTION puede_revertir_periodo(idconsorio integer, periodo text)
RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM periodos p
                   WHERE p."idConsorcio" = idconsorio AND p.periodo = puede_revertir_periodo.periodo
                     AND p."enCurso" AND NOT p."expensaGenerada")
       AND NOT EXISTS (SELECT 1 FROM unidades_cbtes u
                       WHERE u."CD_CONSORCIO" = idconsorio AND u."ID_PERIODO" = puede_revertir_periodo.periodo AND NOT u."LG_ANULADO")
       AND NOT EXISTS (SELECT 1 FROM movimientos_detalle m
                       WHERE m."idConsorcio" = idconsorio AND m."idPeriodo" = puede_revertir_periodo.periodo AND NOT COALESCE(m.anulado, false));
$$;

-- The building's periods, newest first.
CREATE OR REPLACE FUNCTION obtener_info_periodos(id_consorcio integer)
RETURNS TABLE ("Periodo" text, "Vencimiento" timestamp, "EnCurso" boolean, "Cerrado" boolean)
LANGUAGE sql STABLE AS $$
    SELECT p.periodo, p.vencimiento, p."enCurso", p.cerrado
    FROM periodos p
    WHERE p."idConsorcio" = id_consorcio
    ORDER BY p.periodo DESC;
$$;

-- The building's period in course (null when none).
CREATE OR REPLACE FUNCTION PeriodoEnCursoConsorcio(idConsorcio integer)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT p.periodo FROM periodos p WHERE p."idConsorcio" = idConsorcio AND p."enCurso" ORDER BY p.periodo DESC LIMIT 1;
$$;

-- Buildings for a combo ("12 - Centro"), [Todos] (-1) first when todos; the administration's own
-- building (0) only when administracion, inactive ones only when inactivos, and none whose period
-- in course is blocked when nobloq.
CREATE OR REPLACE FUNCTION combo_consorcios(todos boolean, administracion boolean, inactivos boolean, nobloq boolean)
RETURNS TABLE ("ID" integer, "Nombre" text, "Activo" boolean)
LANGUAGE sql STABLE AS $$
    SELECT -1, '[Todos]', true WHERE todos
    UNION ALL
    SELECT c."CD_CONSORCIO", c."CD_CONSORCIO" || ' - ' || COALESCE(c."DS_CONSORCIO_NOMBRE", ''), c.activo
    FROM consorcios c
    WHERE c."CD_CONSORCIO" > CASE WHEN administracion THEN -1 ELSE 0 END
      AND (inactivos OR c.activo)
      AND NOT (nobloq AND EXISTS (SELECT 1 FROM periodos p WHERE p."idConsorcio" = c."CD_CONSORCIO" AND p."enCurso" AND p.bloqueado))
    ORDER BY 1;
$$;

-- ------------------------------------------------------------------ suppliers

-- Suppliers by name; valor filters by criterio: 1 CUIT (ignoring dashes), 2 code, else name.
CREATE OR REPLACE FUNCTION listado_proveedores(criterio integer, valor text, incluir_inactivos boolean)
RETURNS TABLE ("CD_PROVEEDOR" integer, "DS_PROVEED_NOMBRE" text, "DS_PROVEED_CUIT" text, "CD_PROVEED_ESTADO" text)
LANGUAGE sql STABLE AS $$
    SELECT p."CD_PROVEEDOR", p."DS_PROVEED_NOMBRE", p."DS_PROVEED_CUIT", p."CD_PROVEED_ESTADO"
    FROM proveed p
    WHERE (incluir_inactivos OR p."CD_PROVEED_ESTADO" IS DISTINCT FROM 'A')
      AND (valor = '' OR CASE criterio
                             WHEN 1 THEN replace(p."DS_PROVEED_CUIT", '-', '') LIKE '%' || replace(valor, '-', '') || '%'
                             WHEN 2 THEN p."CD_PROVEEDOR"::text = valor
                             ELSE p."DS_PROVEED_NOMBRE" ILIKE '%' || valor || '%'
                         END)
    ORDER BY p."DS_PROVEED_NOMBRE";
$$;

-- What was owed to the supplier before fecha: its voucher lines (not voided) issued before it,
-- less what was paid to it before it.
CREATE OR REPLACE FUNCTION SaldoAnteriorProveedor(proveedor integer, fecha timestamp)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT sum(COALESCE(d."VL_IMPORTE", 0))
                     FROM proveed_cbtes c JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE"
                     WHERE c."CD_PROVEEDOR" = proveedor AND NOT c."LG_ANULADO" AND NOT d.anulado
                       AND COALESCE(c."DT_EMISION", c."DT_ALTA") < SaldoAnteriorProveedor.fecha), 0)
         - COALESCE((SELECT sum(abs(o.total)) FROM proveed_opago o
                     WHERE o."idProveedor" = proveedor AND NOT o.anulado AND o.fecha < SaldoAnteriorProveedor.fecha), 0);
$$;

-- The supplier's account from desde to before hasta: vouchers in Haber (a credit note in Debe),
-- payments in Debe; Saldo runs from the balance before desde. anulado also lists voided ones.
CREATE OR REPLACE FUNCTION estado_cuenta_proveedor(proveedor integer, anulado boolean, desde timestamp, hasta timestamp)
RETURNS TABLE ("Fecha" timestamp, "Descripcion" text, "Debe" numeric, "Haber" numeric, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT m.fecha, m.descripcion, GREATEST(-m.importe, 0), GREATEST(m.importe, 0),
           SaldoAnteriorProveedor(proveedor, desde) + sum(m.importe) OVER (ORDER BY m.fecha, m.orden, m.id)
    FROM (SELECT COALESCE(c."DT_EMISION", c."DT_ALTA") AS fecha, concat_ws(' ', c."CD_CBTE", c."NO_CBTE") AS descripcion,
                 sum(COALESCE(d."VL_IMPORTE", 0)) AS importe, 0 AS orden, c."ID_CBTE" AS id
          FROM proveed_cbtes c JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE"
          WHERE c."CD_PROVEEDOR" = proveedor AND (estado_cuenta_proveedor.anulado OR NOT (c."LG_ANULADO" OR d.anulado))
          GROUP BY c."ID_CBTE"
          UNION ALL
          SELECT o.fecha, CASE WHEN o.tipo = 2 THEN 'Pago a cuenta ' ELSE 'Orden de pago ' END || o.id, -abs(o.total), 1, o.id
          FROM proveed_opago o
          WHERE o."idProveedor" = proveedor AND (estado_cuenta_proveedor.anulado OR NOT o.anulado)) m
    WHERE m.fecha >= desde AND m.fecha < hasta
    ORDER BY m.fecha, m.orden, m.id;
$$;

-- The supplier's items to pay: voucher lines with a balance (tipoPago 1, a credit note 3) and
-- payments on account with credit left (tipoPago 2, ID_CBTE the payment); pagar is the balance.
CREATE OR REPLACE FUNCTION detalle_cbtes_proveedor(id_proveedor integer)
RETURNS TABLE ("ID_CBTE" integer, "NO_LINEA" integer, "CD_CONSORCIO" integer, "CD_PROVEED_DETALLE" integer, "CD_LIQUIDA_SUBRUBRO" integer,
               "ID_UNIDAD" text, fecha timestamp, "VL_SALDO" numeric, pagar numeric, "tipoPago" integer)
LANGUAGE sql STABLE AS $$
    SELECT d."ID_CBTE", d."NO_LINEA", COALESCE(d."CD_CONSORCIO", -1), d."CD_PROVEED_DETALLE", COALESCE(d."CD_LIQUIDA_SUBRUBRO", -1),
           d."ID_UNIDAD", d.emision, d."VL_SALDO", d."VL_SALDO", CASE WHEN d."VL_SALDO" < 0 THEN 3 ELSE 1 END
    FROM proveed_cbtes c JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE"
    WHERE c."CD_PROVEEDOR" = id_proveedor AND NOT c."LG_ANULADO" AND NOT d.anulado AND d."VL_SALDO" <> 0
    UNION ALL
    SELECT o.id, 0, -1, o."idProveedor", -1, '00-000', o.fecha, o."aCuenta", o."aCuenta", 2
    FROM proveed_opago o
    WHERE o."idProveedor" = id_proveedor AND NOT o.anulado AND o."aCuenta" < 0;
$$;

-- Active suppliers (all, or the one asked for when id_proveedor is not -1) with what is left to
-- pay them, net of their credit.
CREATE OR REPLACE FUNCTION detalles_proveed_para_pagos(id_proveedor integer)
RETURNS TABLE ("IdProveedor" integer, "Nombre" text, "Saldo" numeric)
LANGUAGE sql STABLE AS $$
    SELECT p."CD_PROVEEDOR", p."DS_PROVEED_NOMBRE", COALESCE((SELECT sum(x."VL_SALDO") FROM detalle_cbtes_proveedor(p."CD_PROVEEDOR") x), 0)
    FROM proveed p
    WHERE ($1 = -1 OR p."CD_PROVEEDOR" = $1) AND p."CD_PROVEED_ESTADO" IS DISTINCT FROM 'A'
    ORDER BY p."DS_PROVEED_NOMBRE";
$$;

-- The option lists of the supplier's form other than COND_IVA (sitiva), each the rows of its
-- OID_TABLA (ADUANA, CATEG_IVA, ...). No entity: only detalles_proveed reads it.
CREATE TABLE IF NOT EXISTS "tablas_opciones" (
    "OID_TABLA" text NOT NULL,
    "ID" integer NOT NULL,
    "Nombre" text,
    PRIMARY KEY ("OID_TABLA", "ID")
);

-- One result set of the supplier's form: the supplier itself for oid_tabla '-1', else the option
-- list named oid_tabla (ID, Nombre): COND_IVA from sitiva, the others from tablas_opciones.
CREATE OR REPLACE FUNCTION detalles_proveed(id_proveedor integer, oid_tabla text, tipo text)
RETURNS refcursor LANGUAGE plpgsql AS $$
DECLARE
    c refcursor;
BEGIN
    IF oid_tabla = '-1' THEN
        OPEN c FOR SELECT * FROM proveed p WHERE p."CD_PROVEEDOR" = id_proveedor;
    ELSIF oid_tabla = 'COND_IVA' THEN
        OPEN c FOR SELECT s."CD_SITIVA" AS "ID", s."DS_SITIVA" AS "Nombre" FROM sitiva s ORDER BY s."NO_ORDEN";
    ELSE
        OPEN c FOR SELECT o."ID", o."Nombre" FROM tablas_opciones o WHERE o."OID_TABLA" = oid_tabla ORDER BY o."ID";
    END IF;
    RETURN c;
END $$;

-- Voids one line of a supplier voucher that has not been paid: null when there is no such line
-- (or it is already void), false when some of it was paid (saldo differs from importe). Its group
-- rows go, the voucher is voided with its last line and the void is recorded (anulaciones tipo 3).
CREATE OR REPLACE FUNCTION anular_cbte_proveedor(id_comprobante integer, nro_linea integer, id_usuario integer)
RETURNS boolean LANGUAGE plpgsql AS $$
DECLARE
    fila proveed_cbtes_detalle;
BEGIN
    SELECT * INTO fila FROM proveed_cbtes_detalle d
    WHERE d."ID_CBTE" = id_comprobante AND d."NO_LINEA" = nro_linea AND NOT d.anulado
    FOR UPDATE;
    IF NOT FOUND THEN
        RETURN NULL;
    END IF;
    IF COALESCE(fila."VL_SALDO", 0) <> COALESCE(fila."VL_IMPORTE", 0) THEN
        RETURN false;
    END IF;

    UPDATE proveed_cbtes_detalle d SET anulado = true, "VL_SALDO" = 0
    WHERE d."ID_CBTE" = id_comprobante AND d."NO_LINEA" = nro_linea;
    DELETE FROM movimientos_por_grupo m WHERE m."idMovimiento" = id_comprobante AND m."nroLinea" = nro_linea AND m.tipo = 3;
    UPDATE proveed_cbtes c SET "LG_ANULADO" = true
    WHERE c."ID_CBTE" = id_comprobante
      AND NOT EXISTS (SELECT 1 FROM proveed_cbtes_detalle d WHERE d."ID_CBTE" = id_comprobante AND NOT d.anulado);
    INSERT INTO anulaciones (tipo, "idAnulado", "idUsuario", fecha, descripcion)
    VALUES (3, id_comprobante, id_usuario, localtimestamp, 'Anulación de comprobante de proveedor - línea ' || nro_linea);
    RETURN true;
END $$;

-- The supplier's name and phones, and the unit's name and owner (each null when not found).
CREATE OR REPLACE FUNCTION info_proveedor_unidad_tooltip_incidente(id_proveedor integer, id_unidad text)
RETURNS TABLE ("NombreProveedor" text, "TelefonoProveedor" text, "NombreUnidad" text, "Propietario" text)
LANGUAGE sql STABLE AS $$
    SELECT (SELECT p."DS_PROVEED_NOMBRE" FROM proveed p WHERE p."CD_PROVEEDOR" = $1),
           (SELECT string_agg(t.numero, ', ' ORDER BY t.tipo, t.numero) FROM telefonos t WHERE t.id = $1),
           (SELECT concat(u."NO_UNIDAD", '-', u."DS_PISO", u."DS_LETRA") FROM unidades u WHERE u."ID_UNIDAD" = $2),
           (SELECT u."DS_LIQUIDACION_NOMBRE" FROM unidades u WHERE u."ID_UNIDAD" = $2);
$$;

-- The supplier's three latest voucher lines (by voucher creation); id_consorcio or id_cuenta < 0
-- and id_unidad '', '00-000' or '-1' do not filter.
CREATE OR REPLACE FUNCTION select_cbtesanteriores(id_proveedor integer, id_consorcio integer, id_unidad text, id_cuenta integer)
RETURNS TABLE ("Numero" text, "IdConsorcio" integer, "NombreConsorcio" text, "IdUnidad" text, "NombreUnidad" text, "IdSubrubro" integer,
               "NombreSubrubro" text, "Detalle" text, "Periodo" text, "Importe" numeric, "Emision" timestamp, "Vencimiento" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT d."NO_CBTE_DETALLE", COALESCE(d."CD_CONSORCIO", -1), co."DS_CONSORCIO_NOMBRE", d."ID_UNIDAD", u."DS_LIQUIDACION_NOMBRE",
           COALESCE(d."CD_LIQUIDA_SUBRUBRO", -1),
           (SELECT cu."DS_LIQUIDA_SUBRUBRO" FROM cuentas cu
            WHERE cu."CD_LIQUIDA_SUBRUBRO" = d."CD_LIQUIDA_SUBRUBRO" AND cu."idConsorcio" IN (d."CD_CONSORCIO", -1)
            ORDER BY cu."idConsorcio" = -1 LIMIT 1),
           d."DS_CBTE_DETALLE", d."DS_PERIODO", COALESCE(d."VL_IMPORTE", 0), d.emision, d.vencimiento
    FROM proveed_cbtes c
    JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE"
    LEFT JOIN consorcios co ON co."CD_CONSORCIO" = d."CD_CONSORCIO"
    LEFT JOIN unidades u ON u."ID_UNIDAD" = d."ID_UNIDAD"
    WHERE c."CD_PROVEEDOR" = $1
      AND ($2 < 0 OR d."CD_CONSORCIO" = $2)
      AND ($3 IN ('', '00-000', '-1') OR d."ID_UNIDAD" = $3)
      AND ($4 < 0 OR d."CD_LIQUIDA_SUBRUBRO" = $4)
    ORDER BY c."DT_ALTA" DESC NULLS LAST, d."NO_LINEA"
    LIMIT 3;
$$;

-- The building's units (ComboItemStr), its accounts of the types tipo_cuenta lists (ComboItem,
-- as ComboCuentas gives them) and the supplier's latest voucher lines there.
CREATE OR REPLACE FUNCTION select_unidades_cuentas_cbtesanteriores(id_consorcio integer, id_proveedor integer, tipo_cuenta text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    u refcursor;
    c refcursor;
    a refcursor;
BEGIN
    OPEN u FOR SELECT x."ID_UNIDAD" AS "ID", x."ID_UNIDAD" || ' - ' || COALESCE(x."DS_LIQUIDACION_NOMBRE", '') AS "Nombre", true AS "Activo"
               FROM unidades x WHERE x."CD_CONSORCIO" = id_consorcio ORDER BY x."ID_UNIDAD";
    RETURN NEXT u;
    OPEN c FOR SELECT x."CD_LIQUIDA_SUBRUBRO" AS "ID", x."DS_LIQUIDA_SUBRUBRO" AS "Nombre", NOT x."LG_ANULADO" AS "Activo"
               FROM ComboCuentas(id_consorcio, tipo_cuenta) x;
    RETURN NEXT c;
    OPEN a FOR SELECT * FROM select_cbtesanteriores(id_proveedor, id_consorcio, '', -1);
    RETURN NEXT a;
END $$;

-- ------------------------------------------------------------------ incidents and desktop

-- The combos of the incident forms, in order: active buildings, suppliers, users above owner
-- level of the administration (and the special ones when mostrar_usuarios_especiales), incident
-- types and states of the administration or shared (-1).
CREATE OR REPLACE FUNCTION select_consorcios_proveedores_usuarios_tipos_estados_nuevo(id_admin integer, mostrar_usuarios_especiales boolean)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c refcursor;
    p refcursor;
    u refcursor;
    t refcursor;
    e refcursor;
BEGIN
    OPEN c FOR SELECT x."CD_CONSORCIO" AS "ID", x."CD_CONSORCIO" || ' - ' || COALESCE(x."DS_CONSORCIO_NOMBRE", '') AS "Nombre", x.activo AS "Activo"
               FROM consorcios x WHERE x.activo ORDER BY x."CD_CONSORCIO";
    RETURN NEXT c;
    OPEN p FOR SELECT x."CD_PROVEEDOR" AS "ID", x."DS_PROVEED_NOMBRE" AS "Nombre", x."CD_PROVEED_ESTADO" = 'V' AS "Activo"
               FROM proveed x ORDER BY x."DS_PROVEED_NOMBRE";
    RETURN NEXT p;
    OPEN u FOR SELECT x."ID_USUARIO" AS "ID", x."DS_USUARIO" AS "Nombre", true AS "Activo"
               FROM usuarios x
               WHERE NOT x."LG_ANULADO" AND x.nivel > 2
                 AND (x."idAdministracion" = id_admin OR (mostrar_usuarios_especiales AND (x."idAdministracion" = -1 OR x.nivel = 5)))
               ORDER BY x."DS_USUARIO";
    RETURN NEXT u;
    OPEN t FOR SELECT x.id AS "ID", x.nombre AS "Nombre", x.activo AS "Activo"
               FROM tipo x WHERE x.id_administracion IN (id_admin, -1) ORDER BY x.nombre;
    RETURN NEXT t;
    OPEN e FOR SELECT x.id AS "ID", x.nombre AS "Nombre", true AS "Activo"
               FROM estado x WHERE x.id_administracion IN (id_admin, -1) ORDER BY x.id;
    RETURN NEXT e;
END $$;

-- As the _nuevo one, always with the special users.
CREATE OR REPLACE FUNCTION select_consorcios_proveedores_usuarios_tipos_estados(id_admin integer)
RETURNS SETOF refcursor LANGUAGE sql AS $$
    SELECT * FROM select_consorcios_proveedores_usuarios_tipos_estados_nuevo(id_admin, true);
$$;

-- The responsible of the incident's latest line (-1 when it has none).
CREATE OR REPLACE FUNCTION responsable_incidente(incidente integer)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT d.id_responsable FROM incidente_detalle d
                     WHERE d.id_incidente = responsable_incidente.incidente ORDER BY d.linea DESC LIMIT 1), -1);
$$;

-- Incident lines in progress of the administration for the user (or unassigned, -1), by due date.
CREATE OR REPLACE FUNCTION incidentes_escritorio(id_usuario integer, administracion integer)
RETURNS TABLE ("Id" integer, "Descripcion" text, "Fecha" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT d.id_incidente, COALESCE(d.descripcion, i.descripcion), d.vencimiento
    FROM incidente_detalle d JOIN incidente i ON i.id = d.id_incidente
    WHERE d.id_administracion = administracion AND d.id_responsable IN ($1, -1) AND d.id_estado IN (1, 2)
    ORDER BY d.vencimiento, d.id_incidente, d.linea;
$$;

-- Cheques in the portfolio, by due date.
CREATE OR REPLACE FUNCTION vencimientos_cheques()
RETURNS TABLE ("ID_VALOR" text, "NO_VALOR" integer, "NombreBanco" text, "DT_VENCE" timestamp, "VL_IMPORTE" numeric)
LANGUAGE sql STABLE AS $$
    SELECT v."ID_VALOR", v."NO_VALOR", b."DS_BANCO_NOMBRE", v."DT_VENCE", COALESCE(v."VL_IMPORTE", 0)
    FROM caja_valores v LEFT JOIN bancos b ON b."CD_BANCO" = v."CD_BANCO"
    WHERE v."CD_VALOR" = 'CH' AND v."CD_VALOR_ESTADO" = 'P'
    ORDER BY v."DT_VENCE", v.id;
$$;

-- Supplier vouchers with a balance to pay, by due date.
CREATE OR REPLACE FUNCTION vencimientos_comprobantes()
RETURNS TABLE ("ID_CBTE" integer, "NombreProveedor" text, "DT_VENCE" timestamp, "VL_SALDO" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."ID_CBTE", p."DS_PROVEED_NOMBRE", COALESCE(c."DT_VENCE", c."DT_EMISION", c."DT_ALTA"), sum(d."VL_SALDO")
    FROM proveed_cbtes c
    JOIN proveed_cbtes_detalle d ON d."ID_CBTE" = c."ID_CBTE" AND NOT d.anulado
    LEFT JOIN proveed p ON p."CD_PROVEEDOR" = c."CD_PROVEEDOR"
    WHERE NOT c."LG_ANULADO"
    GROUP BY c."ID_CBTE", p."DS_PROVEED_NOMBRE"
    HAVING sum(d."VL_SALDO") > 0
    ORDER BY 3, 1;
$$;

-- ------------------------------------------------------------------ employment and payroll

-- The administration's employment relations: employee (supplier) and building.
CREATE OR REPLACE FUNCTION listado_relaciones(_id_administracion integer)
RETURNS TABLE ("Id" integer, "NombreEmpleado" text, "NombreConsorcio" text, "Activa" boolean)
LANGUAGE sql STABLE AS $$
    SELECT r.id, COALESCE(p."DS_PROVEED_NOMBRE", r.nombre), c."DS_CONSORCIO_NOMBRE", r.activa
    FROM relaciones r
    LEFT JOIN proveed p ON p."CD_PROVEEDOR" = r.id_empleado
    LEFT JOIN consorcios c ON c."CD_CONSORCIO" = r.id_consorcio
    WHERE r.id_administracion = _id_administracion
    ORDER BY 2, 3, r.id;
$$;

-- The administration's payroll settlements from periodo to periodoHasta ('' or '[Todos]' leave a
-- bound open); idConsorcio, idProveedor -1 do not filter; solo_comprobantes_generados keeps those
-- whose vouchers were generated.
DROP FUNCTION IF EXISTS liquidacion_listado(integer, integer, text, text, integer, boolean);
CREATE OR REPLACE FUNCTION liquidacion_listado(idConsorcio integer, idProveedor integer, periodo text, periodoHasta text, administracion integer,
                                               solo_comprobantes_generados boolean)
RETURNS TABLE ("Id" integer, "IdAdministracion" integer, "IdRelacion" integer, "IdProveedor" integer, "IdUsuarioCarga" integer, "Periodo" text,
               "Fecha" timestamp, "Nombre" text, "PorcentajeDescuentos" numeric, "TotalBruto" numeric, "TotalDescuentos" numeric,
               "TotalNeto" numeric, "ComprobantesGenerados" boolean, "NombreProveedor" text, "NombreUsuarioCarga" text, "Data" text)
LANGUAGE sql STABLE AS $$
    SELECT l.id, l.id_administracion, l.id_relacion, l.id_proveedor, l.id_usuario_carga, l.periodo, l.fecha, l.nombre,
           l.porcentaje_descuentos, l.total_bruto, l.total_descuentos, l.total_neto, l.comprobantes_generados,
           p."DS_PROVEED_NOMBRE", u."DS_USUARIO", l."Data"
    FROM liquidacion l
    LEFT JOIN proveed p ON p."CD_PROVEEDOR" = l.id_proveedor
    LEFT JOIN usuarios u ON u."ID_USUARIO" = l.id_usuario_carga
    WHERE l.id_administracion = administracion
      AND ($1 = -1 OR l.id_consorcio = $1)
      AND ($2 = -1 OR l.id_proveedor = $2)
      AND ($3 IN ('', '[Todos]') OR l.periodo >= $3)
      AND ($4 IN ('', '[Todos]') OR l.periodo <= $4)
      AND (NOT solo_comprobantes_generados OR l.comprobantes_generados)
    ORDER BY l.periodo DESC, l.fecha DESC, l.id DESC;
$$;
