-- The transaction journal, written by the database. Load after 01-tables.sql (and the other files).
--
-- The transaction journal screen (journaltransactionView, journaltransactionsviewModel) lists the
-- loggedactions rows of a period by table name (the tables it offers, below) and by action letter
-- (I insertion, U modification, D suppression), and shows each row's fields from originaldata and
-- newdata, which it parses as JSON objects (JObject.Parse, one line per top-level field, an update's
-- fields taken from newdata and looked up in originaldata). The document windows' journal
-- (journaltransactionbytableView) reads a record's rows by tablename + keyid and its lines' rows by
-- the line table's name + parentkeyid (the header's key). The program itself writes only the session
-- rows (O at login, F at close); the rows of the tables' changes are written here.

-- One row per inserted, updated or deleted row: the table and its schema, the action letter and
-- label, the user (the role the program connects as, the login's name), the application name of
-- the connection, the date, the transaction id, the row's key (the column named by TG_ARGV[0]) and
-- for a document line its header's key (the column named by TG_ARGV[1]), the old and the new row as
-- JSON objects in column order, the statement, the changed fields (an update's changed columns with
-- their new values, as a JSON object) and the client's address and port. An update that changes
-- nothing (e.g. a header's totals recomputed to the same values) writes no row.
CREATE FUNCTION galvalia_audit() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    old_row json;
    new_row json;
    changed jsonb;
    row_data jsonb;
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        old_row := to_json(OLD);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        new_row := to_json(NEW);
    END IF;
    IF TG_OP = 'UPDATE' THEN
        SELECT jsonb_object_agg(n.key, n.value) INTO changed
        FROM jsonb_each(new_row::jsonb) n
        WHERE n.value IS DISTINCT FROM old_row::jsonb -> n.key;
        IF changed IS NULL THEN
            RETURN NULL;
        END IF;
    END IF;
    row_data := coalesce(new_row, old_row)::jsonb;
    INSERT INTO loggedactions (transactionid, tablename, schemaname, applicationname, username, actiondate,
                               keyid, keyname, parentkeyid, originaldata, newdata, querydata, changedfields,
                               modeaction, modelibelle, clientadresse, clientport)
    VALUES (txid_current(), TG_TABLE_NAME, TG_TABLE_SCHEMA, current_setting('application_name'), session_user,
            clock_timestamp()::timestamp, row_data ->> TG_ARGV[0], TG_ARGV[0], row_data ->> TG_ARGV[1],
            old_row::text, new_row::text, current_query(), changed::text,
            left(TG_OP, 1), CASE TG_OP WHEN 'INSERT' THEN 'Insertion' WHEN 'UPDATE' THEN 'Modification' ELSE 'Suppression' END,
            host(inet_client_addr()), inet_client_port()::text);
    RETURN NULL;
END $$;

-- The tables the screen offers (journaltransactionsviewmodel.cs, _lsttable), with their key and,
-- for lines, their header's key.
CREATE TRIGGER produits_audit AFTER INSERT OR UPDATE OR DELETE ON produits
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('produitid');
CREATE TRIGGER clients_audit AFTER INSERT OR UPDATE OR DELETE ON clients
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('clientid');
CREATE TRIGGER fournisseurs_audit AFTER INSERT OR UPDATE OR DELETE ON fournisseurs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('fournisseurid');
CREATE TRIGGER stocks_audit AFTER INSERT OR UPDATE OR DELETE ON stocks
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('stockid');

CREATE TRIGGER fdeviss_audit AFTER INSERT OR UPDATE OR DELETE ON fdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('fdevisid');
CREATE TRIGGER detfdeviss_audit AFTER INSERT OR UPDATE OR DELETE ON detfdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detfdevisid', 'fdevisid');
CREATE TRIGGER cdeviss_audit AFTER INSERT OR UPDATE OR DELETE ON cdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cdevisid');
CREATE TRIGGER detcdeviss_audit AFTER INSERT OR UPDATE OR DELETE ON detcdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcdevisid', 'cdevisid');
CREATE TRIGGER fcommandes_audit AFTER INSERT OR UPDATE OR DELETE ON fcommandes
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('fcommandeid');
CREATE TRIGGER detfcs_audit AFTER INSERT OR UPDATE OR DELETE ON detfcs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detfcid', 'fcommandeid');
CREATE TRIGGER ccommandes_audit AFTER INSERT OR UPDATE OR DELETE ON ccommandes
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('ccommandeid');
CREATE TRIGGER detccs_audit AFTER INSERT OR UPDATE OR DELETE ON detccs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detccid', 'ccommandeid');
CREATE TRIGGER fbls_audit AFTER INSERT OR UPDATE OR DELETE ON fbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('fblid');
CREATE TRIGGER detfbls_audit AFTER INSERT OR UPDATE OR DELETE ON detfbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detfblid', 'fblid');
CREATE TRIGGER ffactures_audit AFTER INSERT OR UPDATE OR DELETE ON ffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('ffactureid');
CREATE TRIGGER detffactures_audit AFTER INSERT OR UPDATE OR DELETE ON detffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detffactureid', 'ffactureid');
CREATE TRIGGER fbrs_audit AFTER INSERT OR UPDATE OR DELETE ON fbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('fbrid');
CREATE TRIGGER detfbrs_audit AFTER INSERT OR UPDATE OR DELETE ON detfbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detfbrid', 'fbrid');
CREATE TRIGGER favoirs_audit AFTER INSERT OR UPDATE OR DELETE ON favoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('favoirid');
CREATE TRIGGER detfavoirs_audit AFTER INSERT OR UPDATE OR DELETE ON detfavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detfavoirid', 'favoirid');

CREATE TRIGGER cbls_audit AFTER INSERT OR UPDATE OR DELETE ON cbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cblid');
CREATE TRIGGER detcbls_audit AFTER INSERT OR UPDATE OR DELETE ON detcbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcblid', 'cblid');
CREATE TRIGGER cfactures_audit AFTER INSERT OR UPDATE OR DELETE ON cfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cfactureid');
CREATE TRIGGER detcfactures_audit AFTER INSERT OR UPDATE OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcfactureid', 'cfactureid');
CREATE TRIGGER cbrs_audit AFTER INSERT OR UPDATE OR DELETE ON cbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cbrid');
CREATE TRIGGER detcbrs_audit AFTER INSERT OR UPDATE OR DELETE ON detcbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcbrid', 'cbrid');
CREATE TRIGGER cavoirs_audit AFTER INSERT OR UPDATE OR DELETE ON cavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cavoirid');
CREATE TRIGGER detcavoirs_audit AFTER INSERT OR UPDATE OR DELETE ON detcavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcavoirid', 'cavoirid');
CREATE TRIGGER ctickets_audit AFTER INSERT OR UPDATE OR DELETE ON ctickets
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('cticketid');
CREATE TRIGGER detctickets_audit AFTER INSERT OR UPDATE OR DELETE ON detctickets
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('detcticketid', 'cticketid');

CREATE TRIGGER creglements_audit AFTER INSERT OR UPDATE OR DELETE ON creglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('creglementid');
CREATE TRIGGER creglementdets_audit AFTER INSERT OR UPDATE OR DELETE ON creglementdets
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('creglementdetid', 'creglementid');
CREATE TRIGGER freglements_audit AFTER INSERT OR UPDATE OR DELETE ON freglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('freglementid');
CREATE TRIGGER freglementdets_audit AFTER INSERT OR UPDATE OR DELETE ON freglementdets
    FOR EACH ROW EXECUTE FUNCTION galvalia_audit('freglementdetid', 'freglementid');
