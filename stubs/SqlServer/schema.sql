-- Stand-in for SQL Server (stubs/SqlServer): the NAV tables of one company (CRONUS), default
-- layout (Extension Mode off), with the columns that the library's queries name and NAV's types:
-- Code/Text nav_text, Integer/Option nav_int, Decimal nav_decimal, Boolean nav_boolean,
-- Date/DateTime nav_datetime, BLOB nav_blob (setup.sql). Tests and examples insert their rows.
CREATE TABLE "cronus$utilities agents setup" (
  "no_" nav_text PRIMARY KEY, "agents portal password" nav_text, "allow check manage contracts" nav_boolean,
  "allow reg_ elect_ contracts" nav_boolean, "allow reg_ gn contracts" nav_boolean, "allow reg_ gp contracts" nav_boolean,
  "allow reg_ multicom cont_" nav_boolean, "allow register collections" nav_boolean, "allow print documents" nav_boolean,
  "allow view client movements" nav_boolean, "allow create consumption local" nav_boolean, "allow create clients" nav_boolean,
  "allow create alt_ address" nav_boolean, "block access" nav_boolean, "allow change customer data" nav_boolean,
  "allow change shipp_ paym_ data" nav_boolean, "allow change tariff" nav_boolean, "allow check commissions" nav_boolean,
  "allow reg_ elect_ es contracts" nav_boolean, "mask other cust_ contacts" nav_boolean, "automatic a2" nav_boolean,
  "automatic a012" nav_boolean, "portal access level" nav_int, "activate proposals" nav_boolean, "mandatory proposal" nav_boolean);
CREATE TABLE "cronus$vendor" (
  "no_" nav_text PRIMARY KEY, "name" nav_text, "e-mail" nav_text, "phone no_" nav_text, "vat registration no_" nav_text);
CREATE TABLE "cronus$customer" (
  "no_" nav_text PRIMARY KEY, "name" nav_text, "phone no_" nav_text, "vat registration no_" nav_text, "e-mail" nav_text,
  "cust_ portal password" nav_text);
