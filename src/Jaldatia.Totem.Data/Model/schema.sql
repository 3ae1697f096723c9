-- PostgreSQL schema of the Jaldatia.Totem models (Model/LocalEntities.* and Model/TotemEntities.*).
-- The same file is loaded into both databases: jaldatia_local (LocalEntities: all six tables)
-- and jaldatia_totem (TotemEntities: uses only sales). Table and column names are the entity and
-- property names in lower case. Re-runnable: it creates only what is missing, it drops nothing.
--   psql -h 127.0.0.1 -U postgres -v ON_ERROR_STOP=1 -d jaldatia_local -f schema.sql
--   psql -h 127.0.0.1 -U postgres -v ON_ERROR_STOP=1 -d jaldatia_totem -f schema.sql

CREATE TABLE IF NOT EXISTS adicional (
    idadicional integer NOT NULL,
    nombre text,
    descripcion text,
    precio integer NOT NULL,
    stock integer NOT NULL,
    imagen text,
    PRIMARY KEY (idadicional)
);

CREATE TABLE IF NOT EXISTS categoria (
    idcategoria integer NOT NULL,
    nombre text,
    PRIMARY KEY (idcategoria)
);

CREATE TABLE IF NOT EXISTS payment (
    idpayment integer NOT NULL,
    imagen text,
    nombre text,
    PRIMARY KEY (idpayment)
);

CREATE TABLE IF NOT EXISTS initialconfig (
    idproductor text,
    idtotem text NOT NULL,
    pais text,
    codigoacceso text,
    tipovoucher text,
    imagebanner text,
    imagevoucher text,
    printfirst text,
    permitefactura text,
    codigovalidacion text,
    solicitarnombre text,
    solicitarrut text,
    codigocomerciointerno text,
    ubicacion text,
    nombreusuario text,
    nombreorganizador text,
    anticipa text,
    qr text,
    pinpadversion text,
    decimales boolean NOT NULL,
    PRIMARY KEY (idtotem)
);

CREATE TABLE IF NOT EXISTS producto (
    idproducto integer NOT NULL,
    idcategoria integer NOT NULL,
    nombre text,
    descripcion text,
    precio integer NOT NULL,
    imagen text,
    extras text,
    PRIMARY KEY (idproducto)
);

CREATE TABLE IF NOT EXISTS sales (
    idsales serial NOT NULL,
    transaccion text,
    insercion text,
    idtotem text,
    date timestamp NOT NULL,
    qty bigint,
    grandtotal bigint NOT NULL,
    wichpaid text,
    idproductor text,
    country text,
    errorlog text,
    version text,
    mediopago text,
    PRIMARY KEY (idsales)
);
