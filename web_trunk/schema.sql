-- web_trunk database: the tables and columns that the running code reads and writes.

CREATE TABLE users (
    id bigserial PRIMARY KEY,
    username text NOT NULL,
    joindate timestamp NOT NULL DEFAULT now(),
    description text,
    status integer NOT NULL DEFAULT 0,
    membership integer NOT NULL DEFAULT 0,
    robux bigint NOT NULL DEFAULT 0,
    passwordhash text,
    ip text,
    gender integer,
    theme text,
    inviter text,
    lastonline timestamp NOT NULL DEFAULT now(),
    numberfollows bigint NOT NULL DEFAULT 0,
    numberfollowings bigint NOT NULL DEFAULT 0,
    currentuserpresence bigint NOT NULL DEFAULT 0,
    currentplacename text NOT NULL DEFAULT '',
    isbuildersclubmember boolean NOT NULL DEFAULT false,
    thumbnailimageurl text,
    headshotimageurl text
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

-- accounts: sign-up, log-in, settings, status

-- invite keys: the sign-up needs an unused one and marks it used (InviteKeyFramework, SignupFramework 004)
CREATE TABLE invitekeys (
    invitekeyid bigserial PRIMARY KEY,
    invitekeyuuid text NOT NULL UNIQUE,
    created timestamp NOT NULL DEFAULT now(),
    used boolean NOT NULL DEFAULT false,
    usedby bigint REFERENCES users (id),
    createdby bigint
);

-- friends, profiles, search, admin pages

-- a user's friends (FriendFramework, 006)
CREATE TABLE user_friend (
    user_id bigint PRIMARY KEY REFERENCES users (id),
    friends bigint[] NOT NULL DEFAULT '{}'
);

-- pending friend requests (FriendFramework, 006)
CREATE TABLE user_friend_request (
    sender_id bigint NOT NULL REFERENCES users (id),
    recipient_id bigint NOT NULL REFERENCES users (id),
    PRIMARY KEY (sender_id, recipient_id)
);

-- the profile page counts a user's unread messages
CREATE TABLE personal_messages (
    id bigserial PRIMARY KEY,
    recipient_id bigint NOT NULL REFERENCES users (id),
    is_read boolean NOT NULL DEFAULT false
);

-- sessions (.ROBLOSECURITY values) that hold an upload ticket (002's AdmiModel)
CREATE TABLE authentication_tickets (
    ticket text PRIMARY KEY
);

-- avatar, body colours, thumbnails

-- a user's avatar (AvatarFramework, 004): worn assets, body colours (brick colour numbers), avatar type (R6/R15);
-- the column order counts: GetPlayerAvatarType reads avatartype as the 12th column of "select *"
CREATE TABLE avatars (
    userid bigint PRIMARY KEY REFERENCES users (id),
    wearingassetids bigint[] NOT NULL DEFAULT '{}',
    feetcolorid integer NOT NULL DEFAULT 1,
    lefthandcolorid integer NOT NULL DEFAULT 1,
    wearinganimations jsonb,
    header integer NOT NULL DEFAULT 1,
    leftarm integer NOT NULL DEFAULT 1,
    leftleg integer NOT NULL DEFAULT 1,
    rightleg integer NOT NULL DEFAULT 1,
    torso integer NOT NULL DEFAULT 1,
    rightarm integer NOT NULL DEFAULT 1,
    avatartype text NOT NULL DEFAULT 'R15'
);

-- the results of a user's avatar renders (Character.aspx answers the first one)
CREATE TABLE avatarrender (
    id bigserial PRIMARY KEY,
    userid bigint NOT NULL REFERENCES users (id),
    result text NOT NULL
);

-- catalog, items, economy, assets
-- Robux: users.robux. An item for sale is a row with isforsale = 1, owned (sold) by owneruserid;
-- buying one adds a row owned by the buyer (isforsale 0) whose name is the bought item's id:
-- a user owns asset A when a row has owneruserid = user and (id = A or name = A).
-- The uploaded file of asset <id> is Settings.AssetsPath/assets/<id>.

CREATE TABLE assets (
    id bigserial PRIMARY KEY,
    name text NOT NULL,
    description text NOT NULL DEFAULT '',
    type integer NOT NULL,
    robuxprice bigint NOT NULL DEFAULT 0,
    isforsale integer NOT NULL DEFAULT 0,
    owneruserid bigint NOT NULL,
    creatortype text NOT NULL DEFAULT 'User',
    islimited boolean NOT NULL DEFAULT false,
    islimitedunique boolean NOT NULL DEFAULT false,
    remaining integer,
    contenttype text,
    moderationstatus integer NOT NULL DEFAULT 1,
    placeversion integer NOT NULL DEFAULT 1,
    sales bigint NOT NULL DEFAULT 0,
    upvotes bigint NOT NULL DEFAULT 0,
    downvotes bigint NOT NULL DEFAULT 0,
    created timestamp NOT NULL DEFAULT now(),
    updated timestamp NOT NULL DEFAULT now(),
    lastupdated timestamp NOT NULL DEFAULT now()
);

CREATE TABLE groups (
    id bigserial PRIMARY KEY,
    groupname text NOT NULL
);

-- games and places
-- A place is an asset of type 9 (Place) owned by owneruserid (GameFramework: games page, the user's games,
-- uploadplace, which also keeps its file as Settings.DataHostPath/places/data/<id>.rbxlx); hits are its visits.
-- Asset ids under 30 are the placeholder places that the place page sends to /game/senkoengine30: new ones start at 30.
ALTER TABLE assets
    ADD COLUMN hits bigint NOT NULL DEFAULT 0,
    ADD COLUMN genre integer NOT NULL DEFAULT 0,
    ADD COLUMN ispublicdomain boolean NOT NULL DEFAULT false,
    ADD COLUMN isvip boolean NOT NULL DEFAULT false,
    ADD COLUMN maxplayers integer NOT NULL DEFAULT 30;
ALTER SEQUENCE assets_id_seq RESTART WITH 30;

-- game server and client calls

-- data stores of the places' game servers: a JSON value per (place, scope, key)
-- (004's persistence/set and persistence/getV2; the table's name is Settings.DataStoreDatabaseName)
CREATE TABLE playerdatastores (
    placeid bigint NOT NULL,
    scope text NOT NULL,
    key text NOT NULL,
    entries jsonb NOT NULL,
    PRIMARY KEY (placeid, scope, key)
);

