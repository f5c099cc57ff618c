-- Procedimiento solo para las pruebas: su tabla respuesta trae una bandera que no es un numero.
CREATE OR REPLACE PROCEDURE erpConfigurador.prueba_banderaTexto()
    SELECT 'sin numero' AS bandera, 'texto' AS mensaje;
-- Su tabla respuesta trae solo una de las dos columnas.
CREATE OR REPLACE PROCEDURE erpConfigurador.prueba_soloBandera()
    SELECT -1 AS bandera;
CREATE OR REPLACE PROCEDURE erpConfigurador.prueba_soloMensaje()
    SELECT 'Solo mensaje' AS mensaje;
