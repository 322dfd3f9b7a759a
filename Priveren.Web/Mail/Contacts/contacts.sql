-- Contacts database (SQLite, reached through ODBC by WgsContactSource).
-- Applied to a fresh data folder: sqlite3 <db> < contacts.sql

-- owner: the account, "user@domain" in lower case. access_level: 4 edit and delete, 3 edit, 2 add.
CREATE TABLE IF NOT EXISTS folders (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    parent INTEGER NOT NULL DEFAULT 0,
    owner TEXT,
    shared INTEGER NOT NULL DEFAULT 0,
    access_level INTEGER NOT NULL DEFAULT 4
);

-- owner: the owner of the contact's folder; NULL for a public contact (folder 0).
CREATE TABLE IF NOT EXISTS contacts (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    folder INTEGER NOT NULL DEFAULT 0,
    owner TEXT,
    display_name TEXT NOT NULL DEFAULT '',
    first_name TEXT NOT NULL DEFAULT '',
    last_name TEXT NOT NULL DEFAULT '',
    email TEXT NOT NULL DEFAULT '',
    company TEXT NOT NULL DEFAULT '',
    job_title TEXT NOT NULL DEFAULT '',
    department TEXT NOT NULL DEFAULT '',
    distribution_list INTEGER NOT NULL DEFAULT 0
);

-- type: Home-Phone, Mobile-Phone, Business-Phone, Business-Fax.
CREATE TABLE IF NOT EXISTS phones (
    contact INTEGER NOT NULL,
    type TEXT NOT NULL,
    number TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (contact, type)
);

-- prefix: Home-, Business-.
CREATE TABLE IF NOT EXISTS addresses (
    contact INTEGER NOT NULL,
    prefix TEXT NOT NULL,
    street TEXT NOT NULL DEFAULT '',
    city TEXT NOT NULL DEFAULT '',
    state TEXT NOT NULL DEFAULT '',
    country TEXT NOT NULL DEFAULT '',
    postal_code TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (contact, prefix)
);

-- The members of a distribution list (a contact with distribution_list = 1).
CREATE TABLE IF NOT EXISTS group_members (
    contact INTEGER NOT NULL,
    address TEXT NOT NULL
);
