-- Stand-in for SQL Server (stubs/SqlServer): what PostgreSQL needs to run the library's T-SQL by
-- itself, loaded before schema.sql. NAV's column types as domains with NAV's defaults, T-SQL's
-- functions, and its + on text and on datetimes.
CREATE DOMAIN nav_text AS text NOT NULL DEFAULT '';
CREATE DOMAIN nav_int AS integer NOT NULL DEFAULT 0;
CREATE DOMAIN nav_decimal AS numeric(38,20) NOT NULL DEFAULT 0;
CREATE DOMAIN nav_boolean AS smallint NOT NULL DEFAULT 0;
CREATE DOMAIN nav_datetime AS timestamp NOT NULL DEFAULT '1753-01-01';
CREATE DOMAIN nav_blob AS bytea;

CREATE FUNCTION year(timestamp) RETURNS integer AS $$ SELECT extract(year FROM $1)::integer $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION month(timestamp) RETURNS integer AS $$ SELECT extract(month FROM $1)::integer $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION day(timestamp) RETURNS integer AS $$ SELECT extract(day FROM $1)::integer $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION len(text) RETURNS integer AS $$ SELECT length(rtrim($1)) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION space(integer) RETURNS text AS $$ SELECT repeat(' ', $1) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION charindex(text, text) RETURNS integer AS $$ SELECT strpos($2, $1) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION getdate() RETURNS timestamp AS $$ SELECT localtimestamp::timestamp(3) $$ LANGUAGE sql STABLE;
CREATE FUNCTION sysdatetime() RETURNS timestamp AS $$ SELECT localtimestamp $$ LANGUAGE sql STABLE;

-- The date 0 is 1900-01-01; an integer stands for that many days after it.
CREATE FUNCTION sqldate(integer) RETURNS timestamp AS $$ SELECT timestamp '1900-01-01' + $1 * interval '1 day' $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION dateadd(text, bigint, timestamp) RETURNS timestamp AS $$
  SELECT $3 + CASE $1 WHEN 'quarter' THEN $2 * 3 ELSE $2 END * ('1 ' || CASE $1 WHEN 'quarter' THEN 'month' ELSE $1 END)::interval
$$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION dateadd(text, bigint, integer) RETURNS timestamp AS $$ SELECT dateadd($1, $2, sqldate($3)) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer AS $$
  SELECT CASE $1
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3)) - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
    WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3)) - (extract(year FROM $2) * 12 + extract(month FROM $2))
    WHEN 'week' THEN (date_trunc('week', $3 + interval '1 day')::date - date_trunc('week', $2 + interval '1 day')::date) / 7
    WHEN 'day' THEN $3::date - $2::date
    WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
    WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
    ELSE extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2)) END::integer
$$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION datediff(text, integer, timestamp) RETURNS integer AS $$ SELECT datediff($1, sqldate($2), $3) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION datediff(text, timestamp, integer) RETURNS integer AS $$ SELECT datediff($1, $2, sqldate($3)) $$ LANGUAGE sql IMMUTABLE;
CREATE FUNCTION datepart(text, timestamp) RETURNS integer AS $$ SELECT extract(quarter FROM $2)::integer WHERE $1 = 'quarter' UNION ALL SELECT date_part($1, $2)::integer WHERE $1 <> 'quarter' $$ LANGUAGE sql IMMUTABLE;

-- text + text concatenates; an integer LIKE a pattern compares its text; datetime + datetime adds the second one's distance from the date 0;
-- a time cast to datetime falls on the date 0.
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE FUNCTION int_like(integer, text) RETURNS boolean AS $$ SELECT $1::text LIKE $2 $$ LANGUAGE sql IMMUTABLE;
CREATE OPERATOR ~~ (LEFTARG = integer, RIGHTARG = text, FUNCTION = int_like);
CREATE FUNCTION datetime_add(timestamp, timestamp) RETURNS timestamp AS $$ SELECT $1 + ($2 - timestamp '1900-01-01') $$ LANGUAGE sql IMMUTABLE;
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = timestamp, FUNCTION = datetime_add);
CREATE FUNCTION time_datetime(time) RETURNS timestamp AS $$ SELECT timestamp '1900-01-01' + $1 $$ LANGUAGE sql IMMUTABLE;
CREATE CAST (time AS timestamp) WITH FUNCTION time_datetime(time);
