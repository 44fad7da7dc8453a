-- Tables of the SQLite store (schema version 2: journals added). A session's tests and a client's
-- sessions and journals are deleted with them. Each statement runs again harmlessly on an older file.
CREATE TABLE IF NOT EXISTS clients (
   id          INTEGER PRIMARY KEY AUTOINCREMENT,
   guid        TEXT NOT NULL,
   data        TEXT
);

CREATE TABLE IF NOT EXISTS sessions (
   id          INTEGER PRIMARY KEY AUTOINCREMENT,
   guid        TEXT NOT NULL,
   clientid    INTEGER NOT NULL REFERENCES clients(id) ON DELETE CASCADE,
   createdate  TEXT,
   moduleid    TEXT,
   earside     TEXT,
   description TEXT
);

CREATE TABLE IF NOT EXISTS tests (
   id          INTEGER PRIMARY KEY AUTOINCREMENT,
   guid        TEXT,
   sessionid   INTEGER NOT NULL REFERENCES sessions(id) ON DELETE CASCADE,
   testid      TEXT,
   testtype    INTEGER,
   dataversion INTEGER,
   data        BLOB
);

CREATE TABLE IF NOT EXISTS journals (
   id          INTEGER PRIMARY KEY AUTOINCREMENT,
   guid        TEXT NOT NULL,
   clientid    INTEGER NOT NULL REFERENCES clients(id) ON DELETE CASCADE,
   createdate  TEXT,
   data        BLOB
);

CREATE INDEX IF NOT EXISTS ix_journals_clientid ON journals(clientid);
CREATE INDEX IF NOT EXISTS ix_sessions_clientid ON sessions(clientid);
CREATE INDEX IF NOT EXISTS ix_tests_sessionid ON tests(sessionid);
