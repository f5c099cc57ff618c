-- Procedimiento solo para las pruebas: su tabla respuesta trae una bandera que no es un numero.
CREATE OR REPLACE PROCEDURE erpConfigurador.prueba_banderaTexto()
    SELECT 'sin numero' AS bandera, 'texto' AS mensaje;
