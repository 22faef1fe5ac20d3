-- Oracle functions that MariaDB 10.11 (sql_mode=ORACLE) lacks, as stored functions of TCMR
-- (they resolve for sessions whose default database is TCMR, as the connection strings set).
DELIMITER //
-- Oracle date format -> STR_TO_DATE format (the elements the project's SQL uses)
CREATE OR REPLACE FUNCTION ORA_DATE_FORMAT(f VARCHAR2) RETURN VARCHAR2 DETERMINISTIC AS
  r VARCHAR2(200);
BEGIN
  r := UPPER(f);
  r := REPLACE(r, 'YYYY', '%Y');
  r := REPLACE(r, 'RRRR', '%Y');
  r := REPLACE(r, 'HH24', '%H');
  r := REPLACE(r, 'HH12', '%h');
  r := REPLACE(r, 'HH', '%h');
  r := REPLACE(r, 'MI', '%i');
  r := REPLACE(r, 'MM', '%m');
  r := REPLACE(r, 'DD', '%d');
  r := REPLACE(r, 'SS', '%s');
  r := REPLACE(r, 'YY', '%y');
  RETURN r;
END;
//
CREATE OR REPLACE FUNCTION TO_DATE(s VARCHAR2, f VARCHAR2) RETURN DATETIME DETERMINISTIC AS
BEGIN
  RETURN STR_TO_DATE(s, ORA_DATE_FORMAT(f));
END;
//
CREATE OR REPLACE FUNCTION TRUNC(d DATETIME) RETURN DATETIME DETERMINISTIC AS
BEGIN
  RETURN CAST(CAST(d AS DATE) AS DATETIME);
END;
//
CREATE OR REPLACE FUNCTION MONTHS_BETWEEN(d1 DATETIME, d2 DATETIME) RETURN DOUBLE DETERMINISTIC AS
BEGIN
  IF DAY(d1) = DAY(d2) OR (DAY(d1) = DAY(LAST_DAY(d1)) AND DAY(d2) = DAY(LAST_DAY(d2))) THEN
    RETURN (YEAR(d1) * 12 + MONTH(d1)) - (YEAR(d2) * 12 + MONTH(d2));
  END IF;
  RETURN (YEAR(d1) * 12 + MONTH(d1)) - (YEAR(d2) * 12 + MONTH(d2))
       + (DAY(d1) - DAY(d2)) / 31.0 + (TIME_TO_SEC(TIME(d1)) - TIME_TO_SEC(TIME(d2))) / (31.0 * 86400);
END;
//
CREATE OR REPLACE FUNCTION TO_NUMBER(s VARCHAR2) RETURN DOUBLE DETERMINISTIC AS
BEGIN
  RETURN CAST(s AS DOUBLE);
END;
//
-- Oracle Text CONTAINS(column, '{phrase}') as the searches call it (the stub renames the call): 100 when the
-- text holds the phrase's words in a row, case aside, else 0
CREATE OR REPLACE FUNCTION ORA_CONTAINS(t CLOB, q VARCHAR2) RETURN INT DETERMINISTIC AS
  p VARCHAR2(4000);
BEGIN
  p := TRIM(REGEXP_REPLACE(q, '[{}]', ''));
  IF t IS NULL OR p IS NULL THEN
    RETURN 0;
  END IF;
  p := REGEXP_REPLACE(REGEXP_REPLACE(LOWER(p), '([][.^$|?*+()\\\\])', '\\\\\\1'), '\\s+', '\\\\s+');
  RETURN CASE WHEN LOWER(t) REGEXP CONCAT('(^|\\W)', p, '($|\\W)') THEN 100 ELSE 0 END;
END;
//
DELIMITER ;
