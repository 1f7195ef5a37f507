-- Stand-in for what only the HQ database holds: the table that marks it as one.
CREATE TABLE HQConfiguration (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
INSERT INTO HQConfiguration DEFAULT VALUES;
