-- Stand-in for Oracle's NVL, which PostgreSQL lacks: the first value unless it is NULL, else the second.
CREATE OR REPLACE FUNCTION NVL(anyelement, anyelement) RETURNS anyelement
    AS 'SELECT COALESCE($1, $2)' LANGUAGE sql IMMUTABLE;
