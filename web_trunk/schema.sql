-- web_trunk database: the tables and columns that the running code reads and writes.

CREATE TABLE users (
    id bigserial PRIMARY KEY,
    username text NOT NULL,
    joindate timestamp NOT NULL DEFAULT now(),
    description text,
    status integer NOT NULL DEFAULT 0,
    membership integer NOT NULL DEFAULT 0,
    lastonline timestamp NOT NULL DEFAULT now(),
    numberfollows bigint NOT NULL DEFAULT 0,
    numberfollowings bigint NOT NULL DEFAULT 0,
    currentuserpresence bigint NOT NULL DEFAULT 0,
    currentplacename text NOT NULL DEFAULT '',
    isbuildersclubmember boolean NOT NULL DEFAULT false
);

CREATE TABLE sessions (
    id bigint NOT NULL REFERENCES users (id),
    key text NOT NULL,
    authticket text,
    expiration timestamp NOT NULL
);

CREATE TABLE users_feeds (
    id bigserial PRIMARY KEY,
    senderid bigint NOT NULL REFERENCES users (id),
    senderusername text NOT NULL,
    status text NOT NULL,
    timestamp timestamp NOT NULL DEFAULT now()
);
