-- The T-SQL compatibility schema of the SQL Server stand-in (stubs/SqlServer): the built-in
-- functions, types and the string + operator that the suite's SQL uses, written for PostgreSQL.
-- Every connection's search_path is its catalog's schema, then this one.
create schema if not exists tsql;
set search_path = tsql;

-- bit and tinyint columns: integers, as T-SQL compares them with 0 and 1; the stand-in reports
-- them to the client as bit and tinyint.
create domain tsql.bit as smallint check (value in (0, 1));
create domain tsql.tinyint as smallint check (value between 0 and 255);

create function tsql.getdate() returns timestamp(3) language sql volatile as 'select clock_timestamp()::timestamp(3)';
create function tsql.isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create function tsql.len(text) returns integer language sql immutable as 'select length(rtrim($1))';
create function tsql.charindex(text, text) returns integer language sql immutable as 'select strpos($2, $1)';
create function tsql.charindex(text, text, integer) returns integer language sql immutable
    as 'select case when strpos(substr($2, $3), $1) = 0 then 0 else strpos(substr($2, $3), $1) + $3 - 1 end';
create function tsql.newid() returns uuid language sql volatile as 'select gen_random_uuid()';
create function tsql.scope_identity() returns numeric language sql volatile as 'select lastval()::numeric';
create function tsql.space(integer) returns text language sql immutable as 'select repeat('' '', $1)';
create function tsql.replicate(text, integer) returns text language sql immutable as 'select repeat($1, $2)';
create function tsql.app_name() returns text language sql stable as 'select current_setting(''application_name'')';
create function tsql.round(double precision, integer) returns double precision language sql immutable
    as 'select round($1::numeric, $2)::double precision';

create function tsql.dateadd(part text, n integer, d timestamp) returns timestamp language sql immutable as $$
    select d + case lower(part)
        when 'yy' then make_interval(years => n) when 'yyyy' then make_interval(years => n) when 'year' then make_interval(years => n)
        when 'mm' then make_interval(months => n) when 'm' then make_interval(months => n) when 'month' then make_interval(months => n)
        when 'wk' then make_interval(weeks => n) when 'ww' then make_interval(weeks => n) when 'week' then make_interval(weeks => n)
        when 'hh' then make_interval(hours => n) when 'hour' then make_interval(hours => n)
        when 'mi' then make_interval(mins => n) when 'n' then make_interval(mins => n) when 'minute' then make_interval(mins => n)
        when 'ss' then make_interval(secs => n) when 's' then make_interval(secs => n) when 'second' then make_interval(secs => n)
        else make_interval(days => n) end
$$;
create function tsql.dateadd(part text, n integer, d date) returns timestamp language sql immutable
    as 'select tsql.dateadd(part, n, d::timestamp)';

create function tsql.datediff(part text, a timestamp, b timestamp) returns integer language sql immutable as $$
    select case lower(part)
        when 'yy' then extract(year from b)::int - extract(year from a)::int
        when 'yyyy' then extract(year from b)::int - extract(year from a)::int
        when 'year' then extract(year from b)::int - extract(year from a)::int
        when 'mm' then (extract(year from b)::int - extract(year from a)::int) * 12 + extract(month from b)::int - extract(month from a)::int
        when 'month' then (extract(year from b)::int - extract(year from a)::int) * 12 + extract(month from b)::int - extract(month from a)::int
        when 'hh' then floor(extract(epoch from date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::int
        when 'hour' then floor(extract(epoch from date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::int
        when 'mi' then floor(extract(epoch from date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
        when 'minute' then floor(extract(epoch from date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
        when 'ss' then floor(extract(epoch from date_trunc('second', b) - date_trunc('second', a)))::int
        when 'second' then floor(extract(epoch from date_trunc('second', b) - date_trunc('second', a)))::int
        else (b::date - a::date) end
$$;

create function tsql.datepart(part text, d timestamp) returns integer language sql immutable as $$
    select case lower(part)
        when 'yy' then extract(year from d) when 'yyyy' then extract(year from d) when 'year' then extract(year from d)
        when 'mm' then extract(month from d) when 'month' then extract(month from d)
        when 'dd' then extract(day from d) when 'day' then extract(day from d)
        when 'dw' then extract(dow from d) + 1 when 'weekday' then extract(dow from d) + 1
        when 'hh' then extract(hour from d) when 'hour' then extract(hour from d)
        when 'mi' then extract(minute from d) when 'minute' then extract(minute from d)
        else extract(doy from d) end::int
$$;

-- T-SQL joins strings with +
create function tsql.concat_plus(text, text) returns text language sql immutable as 'select $1 || $2';
create operator tsql.+ (leftarg = text, rightarg = text, function = tsql.concat_plus);
