-- rbx2017's database, from the SQL its code runs. Names are quoted as the code quotes them.

CREATE TABLE "Users" (
    "userid" bigserial PRIMARY KEY,
    "username" text NOT NULL,
    "password" text NOT NULL,
    "banReason" text,
    "membership" text NOT NULL DEFAULT '0',  -- read as text ("0": no membership)
    "joinDate" text,                         -- read as text
    "banned" boolean,
    "bcOnlyAssets" boolean,
    "fastlogin_lastip" text,
    "fastlogin_lastupdated" timestamptz,
    "fastlogin_key" text,
    "isAdmin" boolean,
    "lastTimeOnline" timestamptz,
    "coins" bigint NOT NULL DEFAULT 0
);

CREATE TABLE "Sessions" (
    "userId" bigint NOT NULL,
    "key" text,
    "deviceId" text,
    "IspCountryCode" text,
    "cookie" text,
    "ipaddr" text
);

CREATE TABLE "AvatarColours" (
    "userId" bigint PRIMARY KEY,
    "Head" int NOT NULL,
    "Torso" int NOT NULL,
    "RightArm" int NOT NULL,
    "LeftArm" int NOT NULL,
    "RightLeg" int NOT NULL,
    "LeftLeg" int NOT NULL
);

CREATE TABLE "Characters" (
    "userId" bigint PRIMARY KEY,
    "customHead" text NOT NULL DEFAULT '{}'  -- JSON: {"assetId": ..., "textureId": ...}
);

CREATE TABLE "ApiKeys" (
    "key" text PRIMARY KEY
);

CREATE TABLE "Games" (
    "place_id" bigint PRIMARY KEY
);

CREATE TABLE "GameThumbnails" (
    "place_id" bigint NOT NULL,
    "url" text NOT NULL
);

CREATE TABLE "AvatarThumbnails" (
    "userId" bigint NOT NULL,
    "size" int NOT NULL,
    "url" text NOT NULL
);

CREATE TABLE "ServerEndpoints" (
    "ip_addr" text NOT NULL,
    "ep_port" int NOT NULL
);
