-- Stand-in for SQL Server (stubs/SqlServer): the NAV tables of one company (CRONUS), default
-- layout (Extension Mode off), with the columns that the library's queries name and NAV's types:
-- Code/Text nav_text, Integer/Option nav_int, Decimal nav_decimal, Boolean nav_boolean,
-- Date/DateTime nav_datetime, BLOB nav_blob (setup.sql). Tests and examples insert their rows.
CREATE TABLE "cronus$agent commission" (
  "agent no_" nav_text, "commission value" nav_decimal, "month" nav_int, "no_ of contracts" nav_int,
  "paid" nav_boolean, "year" nav_int);
CREATE TABLE "cronus$agents portal operation" (
  "agent no_" nav_text, "change type" nav_int, "creation date" nav_datetime, "message" nav_text,
  "reject reason" nav_text, "request no_" nav_text, "status" nav_int, "status date" nav_datetime,
  "utilities contract no_" nav_text);
CREATE TABLE "cronus$agents portal setup" (
  "max_ upload file size" nav_int);
CREATE TABLE "cronus$building" (
  "duplicator" nav_text, "matricial declaration code" nav_text, "matricial declaration date" nav_datetime,
  "no_" nav_text, "port no_" nav_text, "street no_" nav_text);
CREATE TABLE "cronus$communicated reading" (
  "communication method" nav_int, "contract no_" nav_text, "date" nav_datetime, "disabled" nav_boolean,
  "energy type code" nav_text, "id" nav_int, "reading" nav_decimal);
CREATE TABLE "cronus$config_ template header" (
  "code" nav_text, "description" nav_text, "table id" nav_int);
CREATE TABLE "cronus$consumer type" (
  "code" nav_text, "description" nav_text);
CREATE TABLE "cronus$contact" (
  "name" nav_text, "no_" nav_text, "vat registration no_" nav_text);
CREATE TABLE "cronus$cust portal operation" (
  "accepted" nav_boolean, "change type" nav_int, "contract no_" nav_text, "creation date" nav_datetime,
  "creation time" nav_datetime, "id" nav_int, "multicom contract no_" nav_text);
CREATE TABLE "cronus$cust_ ledger entry" (
  "customer no_" nav_text, "document date" nav_datetime, "document no_" nav_text, "document type" nav_int,
  "due date" nav_datetime, "entry no_" nav_int, "external document no_" nav_text,
  "multicom contract no_" nav_text, "open" nav_boolean, "payment agreement" nav_boolean,
  "payment agreement no_" nav_text, "posting date" nav_datetime, "reversed" nav_boolean,
  "reversed entry no_" nav_int, "utilities contract no_" nav_text);
CREATE TABLE "cronus$customer" (
  "address" nav_text, "address 2" nav_text, "agent no_" nav_text, "cell phone no_" nav_text,
  "customer type es" nav_int, "e-mail" nav_text, "id doc_ no_ es" nav_text, "id doc_ type code es" nav_text,
  "name" nav_text, "no_" nav_text, "payment method code" nav_text, "payment terms code" nav_text,
  "phone no_" nav_text, "post code" nav_text, "vat registration no_" nav_text,
  "cust_ portal password" nav_text);
CREATE TABLE "cronus$customer bank account" (
  "code" nav_text, "customer no_" nav_text, "iban" nav_text);
CREATE TABLE "cronus$detailed cust_ ledg_ entry" (
  "amount" nav_decimal, "cust_ ledger entry no_" nav_int, "entry no_" nav_int, "entry type" nav_int,
  "excluded from calculation" nav_boolean, "customer no_" nav_text);
CREATE TABLE "cronus$energy tariff type" (
  "code" nav_text, "commercialization type code" nav_text, "energy_output type code" nav_text,
  "parent energy_output type code" nav_text);
CREATE TABLE "cronus$energy type" (
  "code" nav_text, "description" nav_text, "reactive energy" nav_boolean);
CREATE TABLE "cronus$meter" (
  "code" nav_text, "meter serial no_" nav_text);
CREATE TABLE "cronus$miscelaneous table" (
  "code" nav_text, "description" nav_text, "inactive" nav_boolean, "record type" nav_text,
  "record used for" nav_int);
CREATE TABLE "cronus$output" (
  "code" nav_text, "contracted output" nav_decimal);
CREATE TABLE "cronus$payment method" (
  "code" nav_text, "direct debit" nav_boolean);
CREATE TABLE "cronus$payment terms" (
  "code" nav_text, "description" nav_text);
CREATE TABLE "cronus$portals templates" (
  "template no_" nav_text, "used for" nav_int);
CREATE TABLE "cronus$post code" (
  "city" nav_text, "code" nav_text, "country_region code" nav_text);
CREATE TABLE "cronus$reading" (
  "no_" nav_text, "date" nav_datetime);
CREATE TABLE "cronus$reading invoicing setup" (
  "invoicing day" nav_int, "invoicing month" nav_int, "route no_" nav_text);
CREATE TABLE "cronus$reading line" (
  "communicated reading" nav_decimal, "communicated reading type" nav_int,
  "consumption last real read" nav_decimal, "contract no_" nav_text, "days" nav_int,
  "deactivated" nav_boolean, "energy type" nav_text, "estimated consumption" nav_decimal,
  "estimated reading" nav_decimal, "id" nav_int, "invoiced" nav_boolean, "last reading" nav_decimal,
  "last real reading" nav_decimal, "meter no_" nav_text, "reading" nav_decimal,
  "reading communication date" nav_datetime, "reading no_" nav_text, "starting date" nav_datetime);
CREATE TABLE "cronus$reading route line detail" (
  "consumption local no_" nav_text, "route no_" nav_text);
CREATE TABLE "cronus$sales cr_memo header" (
  "bill-to customer no_" nav_text, "due date" nav_datetime, "ending date" nav_datetime,
  "multicom contract no_" nav_text, "no_" nav_text, "posting date" nav_datetime,
  "starting date" nav_datetime, "supply invoice" nav_boolean, "utilities contract no_" nav_text);
CREATE TABLE "cronus$sales invoice header" (
  "bill-to customer no_" nav_text, "due date" nav_datetime, "ending date" nav_datetime,
  "multicom contract no_" nav_text, "no_" nav_text, "posting date" nav_datetime,
  "starting date" nav_datetime, "supply invoice" nav_boolean, "utilities contract no_" nav_text);
CREATE TABLE "cronus$ship-to address" (
  "address" nav_text, "address 2" nav_text, "code" nav_text, "customer no_" nav_text);
CREATE TABLE "cronus$street" (
  "city description" nav_text, "country_region code" nav_text, "county code" nav_text,
  "district code" nav_text, "locality code" nav_text, "no_" nav_text, "parish code" nav_text,
  "post code" nav_text, "street" nav_text);
CREATE TABLE "cronus$tariff" (
  "available on agents portal" nav_boolean, "commercialization type code" nav_text,
  "multicom tariff" nav_boolean, "no_" nav_text, "tariff" nav_text, "tariff code" nav_text,
  "tariff type" nav_int, "use type" nav_int, "voltage code" nav_text);
CREATE TABLE "cronus$tariff component" (
  "according days" nav_boolean, "according energy type" nav_text, "line no_" nav_int,
  "price according contract" nav_boolean, "price according output" nav_boolean, "tariff no_" nav_text,
  "unit price" nav_decimal, "valid from" nav_datetime, "valid to" nav_datetime);
CREATE TABLE "cronus$tariff output values" (
  "contracted output" nav_decimal, "rank component line no_" nav_int, "tariff no_" nav_text);
CREATE TABLE "cronus$tariff type" (
  "code" nav_text, "commercialization type code" nav_text, "description" nav_text);
CREATE TABLE "cronus$utilities adhesions" (
  "agent no" nav_text, "consumption local no_" nav_text, "customer no_" nav_text,
  "request date" nav_datetime, "request no_" nav_text, "status" nav_int, "status date" nav_datetime,
  "request type" nav_int, "commercialization type code" nav_text, "owner code" nav_text,
  "customer condition code" nav_text, "prioritary customer code" nav_text,
  "customer special need code" nav_text, "customer cae" nav_text, "alternative address code" nav_text,
  "electronic invoice e-mail" nav_text, "dgge consumer type code" nav_text, "tariff type code" nav_text,
  "tariff code" nav_text, "voltage code" nav_text, "payment terms code" nav_text,
  "payment method code" nav_text, "request order no_" nav_text, "bank account iban" nav_text,
  "installation cae" nav_text, "use pressure code" nav_text, "matricial declaration code" nav_text,
  "consumption local fraction" nav_text, "cycle type code es" nav_text, "id doc_ type code es" nav_text,
  "id doc_ no_ es" nav_text, "vat evidence" nav_boolean, "has alternative address" nav_boolean,
  "electronic invoice" nav_boolean, "iban evidence" nav_boolean, "marketing data use" nav_boolean,
  "with customer change" nav_boolean, "consumption type" nav_int, "cycle type" nav_int,
  "tariff type" nav_int, "sepa local instrument" nav_int, "use type" nav_int, "customer type es" nav_int,
  "contracted output" nav_decimal, "contracted output 1 es" nav_decimal,
  "contracted output 2 es" nav_decimal, "contracted output 3 es" nav_decimal,
  "contracted output 4 es" nav_decimal, "contracted output 5 es" nav_decimal,
  "contracted output 6 es" nav_decimal, "contracted output price 1 es" nav_decimal,
  "contracted output price 2 es" nav_decimal, "contracted output price 3 es" nav_decimal,
  "contracted output price 4 es" nav_decimal, "contracted output price 5 es" nav_decimal,
  "contracted output price 6 es" nav_decimal, "signing date" nav_datetime, "supply start date" nav_datetime,
  "matricial declaration date" nav_datetime);
CREATE TABLE "cronus$utilities agents setup" (
  "no_" nav_text, "agents portal password" nav_text, "allow check manage contracts" nav_boolean,
  "allow reg_ elect_ contracts" nav_boolean, "allow reg_ gn contracts" nav_boolean,
  "allow reg_ gp contracts" nav_boolean, "allow reg_ multicom cont_" nav_boolean,
  "allow register collections" nav_boolean, "allow print documents" nav_boolean,
  "allow view client movements" nav_boolean, "allow create consumption local" nav_boolean,
  "allow create clients" nav_boolean, "allow create alt_ address" nav_boolean, "block access" nav_boolean,
  "allow change customer data" nav_boolean, "allow change shipp_ paym_ data" nav_boolean,
  "allow change tariff" nav_boolean, "allow check commissions" nav_boolean,
  "allow reg_ elect_ es contracts" nav_boolean, "mask other cust_ contacts" nav_boolean,
  "automatic a2" nav_boolean, "automatic a012" nav_boolean, "portal access level" nav_int,
  "activate proposals" nav_boolean, "mandatory proposal" nav_boolean);
CREATE TABLE "cronus$utilities contract" (
  "agent no_" nav_text, "annual consumption proposal" nav_decimal, "commercialization type code" nav_text,
  "commission value" nav_decimal, "consumption local no_" nav_text, "customer no_" nav_text, "no_" nav_text,
  "proposal end date" nav_datetime, "proposal start date" nav_datetime, "scoring" nav_decimal,
  "state" nav_int, "supply cpe" nav_text, "tariff code" nav_text, "tariff type code" nav_text,
  "utilities supply no_" nav_text, "supply starting date" nav_datetime, "end date" nav_datetime);
CREATE TABLE "cronus$utilities contract documents" (
  "contract no_" nav_text, "document" nav_blob, "document extension" nav_text, "document id" nav_int,
  "document name" nav_text, "document note" nav_text);
CREATE TABLE "cronus$utilities contract reading lines" (
  "contract no_" nav_text, "readings number" nav_int, "read date" nav_datetime, "read type" nav_text,
  "reading" nav_decimal, "tobeinvoiced" nav_boolean, "previous reading date" nav_datetime,
  "commercialization type code" nav_text);
CREATE TABLE "cronus$utilities county" (
  "code" nav_text, "country_region code" nav_text, "description" nav_text, "district code" nav_text);
CREATE TABLE "cronus$utilities district" (
  "code" nav_text, "country_region code" nav_text, "description" nav_text);
CREATE TABLE "cronus$utilities document setup" (
  "available on agents portal" nav_boolean, "blob extension" nav_text, "code" nav_text,
  "description" nav_text, "template" nav_blob, "template file name" nav_text);
CREATE TABLE "cronus$utilities locality" (
  "code" nav_text, "county code" nav_text, "description" nav_text, "district code" nav_text,
  "parish code" nav_text);
CREATE TABLE "cronus$utilities parish" (
  "code" nav_text, "county code" nav_text, "description" nav_text, "district code" nav_text);
CREATE TABLE "cronus$utilities payment method" (
  "available on agents portal" nav_boolean, "code" nav_text, "description" nav_text);
CREATE TABLE "cronus$utilities proposals" (
  "adhesion no_" nav_text, "agent no_" nav_text, "annual consumption" nav_decimal, "comment" nav_text,
  "commercialization type code" nav_text, "consumption local" nav_text, "consumption local no_" nav_text,
  "customer name" nav_text, "customer no_" nav_text, "customer vat registration no_" nav_text,
  "no_" nav_text, "scoring" nav_decimal, "status" nav_int, "utilities contract no_" nav_text);
CREATE TABLE "cronus$utilities proposals lines" (
  "end date" nav_datetime, "price type" nav_int, "product range" nav_text, "proposal no_" nav_text,
  "start date" nav_datetime);
CREATE TABLE "cronus$utilities report selection" (
  "end date" nav_datetime, "misc color 5" nav_text, "misc color 6" nav_text, "misc color 7" nav_text,
  "start date" nav_datetime, "usage" nav_int);
CREATE TABLE "cronus$utilities setup" (
  "no_ of days rec_ com_ period" nav_int);
CREATE TABLE "cronus$utilities supply" (
  "no_" nav_text, "cpe" nav_text);
CREATE TABLE "cronus$vendor" (
  "name" nav_text, "no_" nav_text, "e-mail" nav_text, "phone no_" nav_text, "vat registration no_" nav_text);
CREATE TABLE "cronus$voltage" (
  "code" nav_text, "description" nav_text);
