-- Bases de MariaDB que usan el codigo y sus dos programas, detras del stand-in de SQL Server.
-- Se puede cargar varias veces.

DELIMITER //

CREATE DATABASE IF NOT EXISTS erpConfigurador //
USE erpConfigurador //

CREATE TABLE IF NOT EXISTS procedimientosAlmacenados (
    idSP INT PRIMARY KEY,
    procedimientoAlmacenado VARCHAR(128) NOT NULL
) //
INSERT IGNORE INTO procedimientosAlmacenados VALUES (4, 'basesERP_CRUD'), (15, 'menu_CRUD') //

CREATE OR REPLACE PROCEDURE procedimientosAlmacenados_CRUD(IN opcion VARCHAR(50))
BEGIN
    IF opcion = 'todos' THEN
        SELECT p.idSP, p.procedimientoAlmacenado FROM procedimientosAlmacenados p ORDER BY p.idSP;
    END IF;
END //

CREATE TABLE IF NOT EXISTS basesERP (
    idBasesERP INT PRIMARY KEY,
    baseSQL VARCHAR(128) NOT NULL,
    servidor VARCHAR(128) NOT NULL,
    usuario VARCHAR(128) NOT NULL,
    clave VARCHAR(128) NOT NULL
) //
INSERT IGNORE INTO basesERP VALUES (11, 'erpSistema', '127.0.0.1', 'sistema', 'Sistema.11') //

CREATE OR REPLACE PROCEDURE basesERP_CRUD(IN opcion VARCHAR(50), IN idBasesERP INT)
BEGIN
    IF opcion = 'datosBase' THEN
        SELECT b.baseSQL, b.servidor, b.usuario, b.clave FROM basesERP b WHERE b.idBasesERP = idBasesERP;
    END IF;
END //

CREATE TABLE IF NOT EXISTS modulos (
    idModulo INT PRIMARY KEY,
    nombre VARCHAR(100) NOT NULL
) //
INSERT IGNORE INTO modulos VALUES (1, 'Nomina'), (2, 'Contabilidad') //

CREATE TABLE IF NOT EXISTS menus (
    idMenu INT PRIMARY KEY,
    idModulo INT NOT NULL,
    nombre VARCHAR(100) NOT NULL,
    ruta VARCHAR(200) NOT NULL
) //
INSERT IGNORE INTO menus VALUES
    (1, 1, 'Alta de empleados', 'Nomina/AltaEmpleado'),
    (2, 1, 'Consulta de empleados', 'Nomina/ConsultaEmpleado'),
    (3, 2, 'Polizas', 'Contabilidad/Polizas') //

CREATE TABLE IF NOT EXISTS usuarioMenu (
    idUsuario INT NOT NULL,
    idBaseErp INT NOT NULL,
    idMenu INT NOT NULL,
    PRIMARY KEY (idUsuario, idBaseErp, idMenu)
) //
INSERT IGNORE INTO usuarioMenu VALUES (132, 20, 1), (132, 20, 2), (132, 20, 3), (132, 11, 3), (7, 20, 2) //

CREATE OR REPLACE PROCEDURE menu_CRUD(IN opcion VARCHAR(50), IN idUsuario INT, IN idBaseErp INT)
BEGIN
    IF opcion = 'MENU_USUARIO' THEN
        IF EXISTS (SELECT 1 FROM usuarioMenu u WHERE u.idUsuario = idUsuario AND u.idBaseErp = idBaseErp) THEN
            SELECT 0 AS bandera, CONCAT('Menu del usuario ', idUsuario, ' en la base ', idBaseErp) AS mensaje;
            SELECT DISTINCT m.idModulo, m.nombre FROM modulos m
                JOIN menus e ON e.idModulo = m.idModulo
                JOIN usuarioMenu u ON u.idMenu = e.idMenu
                WHERE u.idUsuario = idUsuario AND u.idBaseErp = idBaseErp ORDER BY m.idModulo;
            SELECT e.idMenu, e.idModulo, e.nombre, e.ruta FROM menus e
                JOIN usuarioMenu u ON u.idMenu = e.idMenu
                WHERE u.idUsuario = idUsuario AND u.idBaseErp = idBaseErp ORDER BY e.idMenu;
        ELSE
            SELECT -1 AS bandera, CONCAT('El usuario ', IFNULL(idUsuario, ''), ' no tiene menu en la base ', IFNULL(idBaseErp, '')) AS mensaje;
        END IF;
    END IF;
END //

CREATE DATABASE IF NOT EXISTS erpSistema //
USE erpSistema //

CREATE TABLE IF NOT EXISTS procedimientosAlmacenados (
    idSP INT PRIMARY KEY,
    procedimientoAlmacenado VARCHAR(128) NOT NULL
) //
INSERT IGNORE INTO procedimientosAlmacenados VALUES (11, 'arbolMenu_CRUD') //

CREATE OR REPLACE PROCEDURE procedimientosAlmacenados_CRUD(IN opcion VARCHAR(50))
BEGIN
    IF opcion = 'todos' THEN
        SELECT p.idSP, p.procedimientoAlmacenado FROM procedimientosAlmacenados p ORDER BY p.idSP;
    END IF;
END //

CREATE TABLE IF NOT EXISTS perfilCentroCosto (
    idPerfil INT NOT NULL,
    idSysEmpresas INT NOT NULL,
    idSysCPCentroCosto VARCHAR(20) NOT NULL,
    idBaseERP INT NOT NULL,
    seleccionado INT NOT NULL,
    PRIMARY KEY (idPerfil, idSysEmpresas, idSysCPCentroCosto)
) //

CREATE OR REPLACE PROCEDURE arbolMenu_CRUD(IN opcion VARCHAR(50), IN `json` LONGTEXT)
BEGIN
    IF opcion = 'guardarArbolMenu' THEN
        IF (CASE WHEN JSON_VALID(`json`) THEN JSON_TYPE(`json`) END) = 'ARRAY' THEN
            INSERT INTO perfilCentroCosto (idPerfil, idSysEmpresas, idSysCPCentroCosto, idBaseERP, seleccionado)
                SELECT j.idPerfil, j.idSysEmpresas, j.idSysCPCentroCosto, j.idBaseERP, j.seleccionado
                FROM JSON_TABLE(`json`, '$[*]' COLUMNS (
                    idPerfil INT PATH '$.idPerfil',
                    idSysEmpresas INT PATH '$.idSysEmpresas',
                    idSysCPCentroCosto VARCHAR(20) PATH '$.idSysCPCentroCosto',
                    idBaseERP INT PATH '$.idBaseERP',
                    seleccionado INT PATH '$.seleccionado')) j
                ON DUPLICATE KEY UPDATE idBaseERP = VALUES(idBaseERP), seleccionado = VALUES(seleccionado);
            SELECT 0 AS bandera, CONCAT('Se guardaron ', JSON_LENGTH(`json`), ' elementos') AS mensaje;
            SELECT p.idPerfil, p.idSysEmpresas, p.idSysCPCentroCosto, p.idBaseERP, p.seleccionado FROM perfilCentroCosto p
                WHERE p.idPerfil IN (SELECT j.idPerfil FROM JSON_TABLE(`json`, '$[*]' COLUMNS (idPerfil INT PATH '$.idPerfil')) j)
                ORDER BY p.idPerfil, p.idSysEmpresas, p.idSysCPCentroCosto;
        ELSE
            SELECT -1 AS bandera, 'El json no es un arreglo' AS mensaje;
        END IF;
    END IF;
END //

CREATE USER IF NOT EXISTS 'usuario_app'@'%' IDENTIFIED BY '<CONTRASEÑA>' //
CREATE USER IF NOT EXISTS 'bases'@'%' IDENTIFIED BY '<PASSWORD>' //
CREATE USER IF NOT EXISTS 'sistema'@'%' IDENTIFIED BY 'Sistema.11' //
GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON erpConfigurador.* TO 'usuario_app'@'%', 'bases'@'%' //
GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON erpSistema.* TO 'sistema'@'%' //
