-- Esquema de GRSalas (PostgreSQL 15). Nombres sin comillas, en mayúsculas como los escribe el código
-- (PostgreSQL los guarda en minúsculas; Dapper los asocia sin distinguir mayúsculas).
-- Los países no son tabla: vienen del directorio corporativo (DatoPais); EDIFICIO.ID_PAIS guarda su identificador.

CREATE TABLE TIME_ZONE (
    ID_TIME_ZONE    serial PRIMARY KEY,
    DESC_TIME_ZONE  varchar(100) NOT NULL
);

CREATE TABLE IDIOMA (
    ID_IDIOMA       serial PRIMARY KEY,
    COD_IDIOMA      varchar(10) NOT NULL UNIQUE,      -- cultura, p. ej. es-ES
    DESC_IDIOMA     varchar(50) NOT NULL              -- también clave de recurso
);

CREATE TABLE USUARIO (
    ID_USUARIO      serial PRIMARY KEY,
    NOMBRE          varchar(100) NOT NULL,
    APELLIDO1       varchar(100),
    APELLIDO2       varchar(100),
    EMAIL           varchar(200) NOT NULL,
    ACTIVO          boolean NOT NULL DEFAULT true,
    OBSERVACIONES   varchar(500)
);

CREATE TABLE EDIFICIO (
    ID_EDIFICIO      serial PRIMARY KEY,
    DESC_EDIFICIO    varchar(200) NOT NULL,
    DIRECCION        varchar(300),
    BAJA             boolean NOT NULL DEFAULT false,
    ID_PAIS          integer NOT NULL,
    ID_TIME_ZONE     integer NOT NULL REFERENCES TIME_ZONE,
    REPETICION_DIAS  integer,
    REPETICION_VECES integer
);

CREATE TABLE SALA (
    ID_SALA                  serial PRIMARY KEY,
    ID_EDIFICIO              integer NOT NULL REFERENCES EDIFICIO,
    DESC_SALA                varchar(200) NOT NULL,
    UBICACION                varchar(200),
    TIPO_SALA                char(1),                 -- N normal, F formación, E especial
    RESERVABLE               boolean NOT NULL DEFAULT true,
    RESERVABLE_FIN_DE_SEMANA boolean NOT NULL DEFAULT false,
    AUDIOVISUAL              boolean NOT NULL DEFAULT false,
    VIDEOCONFERENCIA         boolean NOT NULL DEFAULT false,
    BAJA                     boolean NOT NULL DEFAULT false,
    EMAIL_RESPONSABLE        varchar(200),
    CAPACIDAD                integer NOT NULL DEFAULT 0,
    OBSERVACIONES            varchar(1000),
    REPETICION_DIAS          integer,
    REPETICION_VECES         integer,
    IMAGEN                   bytea
);

CREATE TABLE TIPO_RECURSO (
    ID_TIPO_RECURSO   serial PRIMARY KEY,
    DESC_TIPO_RECURSO varchar(200),
    BAJA              boolean NOT NULL DEFAULT false
);

CREATE TABLE TIPO_RECURSO_IDIOMA (
    ID_TIPO_RECURSO   integer NOT NULL REFERENCES TIPO_RECURSO ON DELETE CASCADE,
    ID_IDIOMA         integer NOT NULL REFERENCES IDIOMA,
    DESC_TIPO_RECURSO varchar(200),
    PRIMARY KEY (ID_TIPO_RECURSO, ID_IDIOMA)
);

CREATE TABLE SALA_TIPO_RECURSO (
    ID_SALA           integer NOT NULL REFERENCES SALA ON DELETE CASCADE,
    ID_TIPO_RECURSO   integer NOT NULL REFERENCES TIPO_RECURSO,
    EMAIL_RESPONSABLE varchar(200),
    PRIMARY KEY (ID_SALA, ID_TIPO_RECURSO)
);

CREATE TABLE PREFERENCIAS (
    EMAIL_USUARIO varchar(200) PRIMARY KEY,
    ID_EDIFICIO   integer REFERENCES EDIFICIO ON DELETE SET NULL,
    ID_SALA       integer REFERENCES SALA ON DELETE SET NULL,
    ID_TIME_ZONE  integer REFERENCES TIME_ZONE ON DELETE SET NULL,
    ID_IDIOMA     integer REFERENCES IDIOMA ON DELETE SET NULL
);

CREATE TABLE RESERVA (
    ID_RESERVA          serial PRIMARY KEY,
    ID_SALA             integer NOT NULL REFERENCES SALA,
    FECHA_INI           date NOT NULL,
    FECHA_FIN           date NOT NULL,
    HORA_INI            time NOT NULL,
    HORA_FIN            time NOT NULL,
    NOMBRE_SOLICITANTE  varchar(300),
    NOMBRE_PETICIONARIO varchar(300),
    EMAIL_PETICIONARIO  varchar(200),
    EMAIL_SOLICITANTE   varchar(200),
    DESCRIPCION         varchar(500),
    OBSERVACIONES       varchar(2000),
    TIPO_FRECUENCIA     char(1),                      -- D, S, M
    INTERVALO           integer,
    REPETICIONES        integer,
    ORDEN_MES           integer,
    DIA_MES             integer,
    DIAS_SEMANA_MO      boolean,
    DIAS_SEMANA_TU      boolean,
    DIAS_SEMANA_WE      boolean,
    DIAS_SEMANA_TH      boolean,
    DIAS_SEMANA_FR      boolean,
    DIAS_SEMANA_SA      boolean,
    DIAS_SEMANA_SU      boolean
);

CREATE TABLE RESERVA_REPETICION (
    ID_RESERVA    integer NOT NULL REFERENCES RESERVA ON DELETE CASCADE,
    ID_REPETICION integer NOT NULL,
    ID_SALA       integer NOT NULL REFERENCES SALA,
    ESTADO        char(1) NOT NULL DEFAULT 'P',       -- P pendiente, A aceptada, C cancelada
    FECHA         date NOT NULL,
    HORA_INI      time NOT NULL,
    HORA_FIN      time NOT NULL,
    PRIMARY KEY (ID_RESERVA, ID_REPETICION)
);
CREATE INDEX IX_RESERVA_REPETICION_SALA ON RESERVA_REPETICION (ID_SALA, FECHA);

CREATE TABLE RESERVA_TIPO_RECURSO (
    ID_RESERVA      integer NOT NULL REFERENCES RESERVA ON DELETE CASCADE,
    ID_TIPO_RECURSO integer NOT NULL REFERENCES TIPO_RECURSO,
    PRIMARY KEY (ID_RESERVA, ID_TIPO_RECURSO)
);

CREATE TABLE RESERVA_REPETICION_TIPO_RECURSO (
    ID_RESERVA      integer NOT NULL,
    ID_REPETICION   integer NOT NULL,
    ID_TIPO_RECURSO integer NOT NULL REFERENCES TIPO_RECURSO,
    GESTIONADO      boolean NOT NULL DEFAULT false,
    PRIMARY KEY (ID_RESERVA, ID_REPETICION, ID_TIPO_RECURSO),
    FOREIGN KEY (ID_RESERVA, ID_REPETICION) REFERENCES RESERVA_REPETICION ON DELETE CASCADE
);

CREATE TABLE RESERVA_CONVOCATORIA (
    ID_RESERVA      integer PRIMARY KEY REFERENCES RESERVA ON DELETE CASCADE,
    ID_CONVOCATORIA varchar(100) NOT NULL
);

CREATE TABLE RESERVA_CONVOCATORIA_ASISTENTE (
    ID_ASISTENTE     serial PRIMARY KEY,
    ID_RESERVA       integer NOT NULL REFERENCES RESERVA_CONVOCATORIA ON DELETE CASCADE,
    EMAIL_ASISTENTE  varchar(200),
    NOMBRE_ASISTENTE varchar(300)
);

CREATE TABLE RESERVA_REPETICION_CONVOCATORIA_ASISTENTE (
    ID_ASISTENTE     serial PRIMARY KEY,
    ID_RESERVA       integer NOT NULL,
    ID_REPETICION    integer NOT NULL,
    EMAIL_ASISTENTE  varchar(200),
    NOMBRE_ASISTENTE varchar(300),
    FOREIGN KEY (ID_RESERVA, ID_REPETICION) REFERENCES RESERVA_REPETICION ON DELETE CASCADE
);

-- Datos de referencia
INSERT INTO IDIOMA (COD_IDIOMA, DESC_IDIOMA) VALUES ('es-ES', 'Español'), ('en-GB', 'English');

INSERT INTO TIME_ZONE (DESC_TIME_ZONE) VALUES
    ('(UTC+00:00) Lisboa, Londres'),
    ('(UTC+01:00) Madrid, París'),
    ('(UTC+00:00) Canarias'),
    ('(UTC-03:00) Buenos Aires'),
    ('(UTC-05:00) Nueva York');

INSERT INTO USUARIO (NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO)
    VALUES ('Ana', 'García', 'López', 'ana.garcia@grsalas.es', true);
