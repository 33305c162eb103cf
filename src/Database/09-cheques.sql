-- The cheque book's cheques taken by expenses and supplier payments, kept by the database. Load after
-- 01-tables.sql and 03-data.sql (the statuscheques rows).
--
-- An expense (depenses.fchequeid: depenseViewModel, depenseCollectionViewModel) or a supplier payment
-- (freglements.fchequeid: freglementwindow, freglementfact, reglementffacturedetViewModel,
-- reglementfbldetViewModel) picks a cheque among the free ones of its bank (statuschequeid 4 "Non
-- utilisé"); the cheque book's Consulter opens the payment or expense a cheque names
-- (cheques.freglementid, depenseid). The program writes neither on save; on delete it frees the cheque
-- itself before removing the row (an expense's cheque back to 4 and unlinked, depenseCollectionViewModel;
-- a payment's cheque only unlinked, freglementCollectionViewModel, freglementwindow, freglementfact,
-- reglementffacturedetViewModel, reglementfbldetViewModel).
--
-- So: the cheque a row takes (inserted, or its fchequeid changed) is linked to that row and marked 6
-- "Utilisé"; the cheque it lets go (fchequeid changed, or the row deleted) goes back to 4 and loses its
-- link while it is still taken by that row (status 6, linked to it or left unlinked by the program's
-- own statement). A cheque the program has already freed or torn (status 4 or 5), or that another row
-- has taken, stays as it is.
CREATE FUNCTION galvalia_depenses_cheque() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        UPDATE cheques SET depenseid = NULL, statuschequeid = 4
        WHERE chequeid = OLD.fchequeid AND statuschequeid = 6 AND freglementid IS NULL
          AND (depenseid IS NULL OR depenseid = OLD.depenseid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        UPDATE cheques SET depenseid = NEW.depenseid, statuschequeid = 6 WHERE chequeid = NEW.fchequeid;
    END IF;
    RETURN NULL;
END $$;

CREATE FUNCTION galvalia_freglements_cheque() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        UPDATE cheques SET freglementid = NULL, statuschequeid = 4
        WHERE chequeid = OLD.fchequeid AND statuschequeid = 6 AND depenseid IS NULL
          AND (freglementid IS NULL OR freglementid = OLD.freglementid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        UPDATE cheques SET freglementid = NEW.freglementid, statuschequeid = 6 WHERE chequeid = NEW.fchequeid;
    END IF;
    RETURN NULL;
END $$;

CREATE TRIGGER depenses_cheque AFTER INSERT OR DELETE ON depenses
    FOR EACH ROW EXECUTE FUNCTION galvalia_depenses_cheque();
CREATE TRIGGER depenses_cheque_update AFTER UPDATE OF fchequeid ON depenses
    FOR EACH ROW WHEN (OLD.fchequeid IS DISTINCT FROM NEW.fchequeid)
    EXECUTE FUNCTION galvalia_depenses_cheque();

CREATE TRIGGER freglements_cheque AFTER INSERT OR DELETE ON freglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_freglements_cheque();
CREATE TRIGGER freglements_cheque_update AFTER UPDATE OF fchequeid ON freglements
    FOR EACH ROW WHEN (OLD.fchequeid IS DISTINCT FROM NEW.fchequeid)
    EXECUTE FUNCTION galvalia_freglements_cheque();
