-- Stands in for SQL Server's built-in behaviour: T-SQL functions and operators that PostgreSQL can take as its own.
-- Schema compat is searched BEFORE pg_catalog (search_path compat, <db schema>, ..., pg_catalog), so what is defined here
-- overrides PostgreSQL's own for the same argument types: int COUNT/SUM, case-insensitive text comparison, + on strings.
-- Bodies name pg_catalog's operators/functions explicitly where compat overrides them.
CREATE SCHEMA compat;
SET search_path = compat, pg_catalog;

-- COUNT returns int, SUM of int/smallint returns int, SUM of bigint returns bigint (as in SQL Server)
CREATE AGGREGATE compat.count(*) (sfunc = pg_catalog.int8inc, stype = int8, finalfunc = pg_catalog.int4, initcond = '0');
CREATE AGGREGATE compat.count("any") (sfunc = pg_catalog.int8inc_any, stype = int8, finalfunc = pg_catalog.int4, initcond = '0');
CREATE AGGREGATE compat.sum(int4) (sfunc = pg_catalog.int4pl, stype = int4);
CREATE AGGREGATE compat.sum(int8) (sfunc = pg_catalog.int8pl, stype = int8);
CREATE FUNCTION compat.sum2(int4, int2) RETURNS int4 LANGUAGE sql IMMUTABLE
  AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) OPERATOR(pg_catalog.+) $2 END';
CREATE AGGREGATE compat.sum(int2) (sfunc = compat.sum2, stype = int4);

-- text = text like SQL Server's case-insensitive collation, trailing spaces ignored
CREATE FUNCTION compat.ci_eq(text, text) RETURNS bool LANGUAGE sql IMMUTABLE
  AS 'SELECT lower(rtrim($1)) OPERATOR(pg_catalog.=) lower(rtrim($2))';
CREATE FUNCTION compat.ci_ne(text, text) RETURNS bool LANGUAGE sql IMMUTABLE
  AS 'SELECT lower(rtrim($1)) OPERATOR(pg_catalog.<>) lower(rtrim($2))';
CREATE FUNCTION compat.ci_eq(bpchar, bpchar) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT compat.ci_eq($1::text, $2::text)';
CREATE FUNCTION compat.ci_ne(bpchar, bpchar) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT compat.ci_ne($1::text, $2::text)';
CREATE OPERATOR compat.= (leftarg = text, rightarg = text, function = compat.ci_eq);
CREATE OPERATOR compat.<> (leftarg = text, rightarg = text, function = compat.ci_ne);
CREATE OPERATOR compat.= (leftarg = bpchar, rightarg = bpchar, function = compat.ci_eq);
CREATE OPERATOR compat.<> (leftarg = bpchar, rightarg = bpchar, function = compat.ci_ne);

-- int compared with a string: the string is converted to int (int has the higher precedence in SQL Server)
CREATE FUNCTION compat.eq(int4, text) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1 OPERATOR(pg_catalog.=) $2::int4';
CREATE FUNCTION compat.eq(text, int4) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1::int4 OPERATOR(pg_catalog.=) $2';
CREATE FUNCTION compat.ne(int4, text) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1 OPERATOR(pg_catalog.<>) $2::int4';
CREATE FUNCTION compat.ne(text, int4) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1::int4 OPERATOR(pg_catalog.<>) $2';
CREATE OPERATOR compat.= (leftarg = int4, rightarg = text, function = compat.eq);
CREATE OPERATOR compat.= (leftarg = text, rightarg = int4, function = compat.eq);
CREATE OPERATOR compat.<> (leftarg = int4, rightarg = text, function = compat.ne);
CREATE OPERATOR compat.<> (leftarg = text, rightarg = int4, function = compat.ne);

-- bit columns are boolean here; EF compares them with 1/0
CREATE FUNCTION compat.eq(bool, int4) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1 OPERATOR(pg_catalog.=) ($2 OPERATOR(pg_catalog.<>) 0)';
CREATE FUNCTION compat.eq(int4, bool) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $2 OPERATOR(pg_catalog.=) ($1 OPERATOR(pg_catalog.<>) 0)';
CREATE FUNCTION compat.ne(bool, int4) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $1 OPERATOR(pg_catalog.<>) ($2 OPERATOR(pg_catalog.<>) 0)';
CREATE FUNCTION compat.ne(int4, bool) RETURNS bool LANGUAGE sql IMMUTABLE AS 'SELECT $2 OPERATOR(pg_catalog.<>) ($1 OPERATOR(pg_catalog.<>) 0)';
CREATE OPERATOR compat.= (leftarg = bool, rightarg = int4, function = compat.eq);
CREATE OPERATOR compat.= (leftarg = int4, rightarg = bool, function = compat.eq);
CREATE OPERATOR compat.<> (leftarg = bool, rightarg = int4, function = compat.ne);
CREATE OPERATOR compat.<> (leftarg = int4, rightarg = bool, function = compat.ne);

-- + on strings
CREATE OPERATOR compat.+ (leftarg = text, rightarg = text, function = pg_catalog.textcat);

CREATE FUNCTION compat.isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION compat.sysdatetime() RETURNS timestamp LANGUAGE sql VOLATILE AS 'SELECT clock_timestamp()::timestamp';
CREATE FUNCTION compat.scope_identity() RETURNS int8 LANGUAGE sql VOLATILE AS 'SELECT lastval()';

-- DATEDIFF(day, a, b) counts the midnights crossed; the part comes quoted from the rewriter
CREATE FUNCTION compat.datediff(p text, a timestamp, b timestamp) RETURNS int4 LANGUAGE sql IMMUTABLE AS 'SELECT b::date - a::date';
