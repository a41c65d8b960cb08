-- The example's demo rows (PostgreSQL's dialect, loaded by stubs/start after the schema): one
-- agent, two customers, a contract with two invoices and two readings.
INSERT INTO "cronus$utilities agents setup" ("no_", "agents portal password", "allow check manage contracts", "allow check commissions", "portal access level")
VALUES ('AG01', 'demo', 1, 1, 1);
INSERT INTO "cronus$vendor" ("no_", "name", "e-mail") VALUES ('AG01', 'Agente Demo', 'agente@calrerio.example');
INSERT INTO "cronus$post code" ("code", "city", "country_region code") VALUES ('1100-053', 'Lisboa', 'PT'), ('4000-322', 'Porto', 'PT');
INSERT INTO "cronus$customer" ("no_", "name", "vat registration no_", "agent no_", "post code", "address", "e-mail")
VALUES ('C0001', 'Maria Silva', 'PT200000001', 'AG01', '1100-053', 'Rua Augusta 25', 'maria.silva@example.com'),
       ('C0002', 'Rui Costa', 'PT200000002', 'AG01', '4000-322', 'Rua das Flores 12', 'rui.costa@example.com');
INSERT INTO "cronus$sales invoice header" ("no_", "bill-to customer no_", "utilities contract no_", "supply invoice", "posting date", "due date", "starting date", "ending date")
VALUES ('FT2026/101', 'C0001', 'CT0001', 1, '2026-10-05', '2026-11-04', '2026-09-01', '2026-09-30'),
       ('FT2026/135', 'C0001', 'CT0001', 1, '2026-11-05', '2026-12-04', '2026-10-01', '2026-10-31');
INSERT INTO "cronus$cust_ ledger entry" ("entry no_", "customer no_", "document type", "document no_", "open", "utilities contract no_", "posting date", "due date")
VALUES (101, 'C0001', 2, 'FT2026/101', 0, 'CT0001', '2026-10-05', '2026-11-04'),
       (135, 'C0001', 2, 'FT2026/135', 1, 'CT0001', '2026-11-05', '2026-12-04');
INSERT INTO "cronus$detailed cust_ ledg_ entry" ("entry no_", "cust_ ledger entry no_", "entry type", "amount", "customer no_")
VALUES (1010, 101, 1, 48.27, 'C0001'), (1011, 101, 2, -48.27, 'C0001'), (1350, 135, 1, 52.90, 'C0001');
INSERT INTO "cronus$meter" ("code", "meter serial no_") VALUES ('M1', 'SN-2019-0042');
INSERT INTO "cronus$energy type" ("code", "description") VALUES ('EA', 'Energia ativa');
INSERT INTO "cronus$reading" ("no_", "date") VALUES ('LT1', '2026-09-30'), ('LT2', '2026-10-31');
INSERT INTO "cronus$reading line" ("id", "contract no_", "meter no_", "energy type", "reading no_", "starting date", "reading communication date", "days",
  "last real reading", "last reading", "reading", "consumption last real read", "communicated reading", "communicated reading type", "invoiced")
VALUES (1, 'CT0001', 'M1', 'EA', 'LT1', '2026-09-01', '2026-09-30', 29, 10210, 10210, 10398, 188, 10398, 0, 1),
       (2, 'CT0001', 'M1', 'EA', 'LT2', '2026-10-01', '2026-10-31', 30, 10398, 10398, 10601, 203, 10601, 1, 1);
