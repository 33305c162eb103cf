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
-- So: the cheque a row takes (inserted, or its fchequeid changed) is linked to that row and given the
-- row's statusreglementid when it is 1-3, the payment states the cheque book's Payer, En cours and
-- Impayé act on and set through the row (carnetchequeCollectionViewModel.cs:1248, 895, 1308), else 6
-- "Utilisé"; the cheque a row holds follows its status when that changes. The cheque it lets go
-- (fchequeid changed, or the row deleted) goes back to 4 and loses its link while it is still taken by
-- that row (status 1-3 or 6, linked to it or left unlinked by the program's own statement). A cheque the
-- program has already freed or torn (status 4 or 5), or that another row has taken, stays as it is.
CREATE FUNCTION galvalia_depenses_cheque() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        UPDATE cheques SET depenseid = NULL, statuschequeid = 4
        WHERE chequeid = OLD.fchequeid AND statuschequeid IN (1, 2, 3, 6) AND freglementid IS NULL
          AND (TG_OP = 'DELETE' OR OLD.fchequeid IS DISTINCT FROM NEW.fchequeid)
          AND (depenseid IS NULL OR depenseid = OLD.depenseid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        UPDATE cheques SET depenseid = NEW.depenseid,
            statuschequeid = CASE WHEN NEW.statusreglementid BETWEEN 1 AND 3 THEN NEW.statusreglementid ELSE 6 END
        WHERE chequeid = NEW.fchequeid AND (TG_OP = 'INSERT' OR OLD.fchequeid IS DISTINCT FROM NEW.fchequeid
            OR (depenseid = NEW.depenseid AND statuschequeid IN (1, 2, 3, 6)));
    END IF;
    RETURN NULL;
END $$;

CREATE FUNCTION galvalia_freglements_cheque() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        UPDATE cheques SET freglementid = NULL, statuschequeid = 4
        WHERE chequeid = OLD.fchequeid AND statuschequeid IN (1, 2, 3, 6) AND depenseid IS NULL
          AND (TG_OP = 'DELETE' OR OLD.fchequeid IS DISTINCT FROM NEW.fchequeid)
          AND (freglementid IS NULL OR freglementid = OLD.freglementid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        UPDATE cheques SET freglementid = NEW.freglementid,
            statuschequeid = CASE WHEN NEW.statusreglementid BETWEEN 1 AND 3 THEN NEW.statusreglementid ELSE 6 END
        WHERE chequeid = NEW.fchequeid AND (TG_OP = 'INSERT' OR OLD.fchequeid IS DISTINCT FROM NEW.fchequeid
            OR (freglementid = NEW.freglementid AND statuschequeid IN (1, 2, 3, 6)));
    END IF;
    RETURN NULL;
END $$;

CREATE TRIGGER depenses_cheque AFTER INSERT OR DELETE ON depenses
    FOR EACH ROW EXECUTE FUNCTION galvalia_depenses_cheque();
CREATE TRIGGER depenses_cheque_update AFTER UPDATE OF fchequeid, statusreglementid ON depenses
    FOR EACH ROW WHEN (OLD.fchequeid IS DISTINCT FROM NEW.fchequeid OR OLD.statusreglementid <> NEW.statusreglementid)
    EXECUTE FUNCTION galvalia_depenses_cheque();

CREATE TRIGGER freglements_cheque AFTER INSERT OR DELETE ON freglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_freglements_cheque();
CREATE TRIGGER freglements_cheque_update AFTER UPDATE OF fchequeid, statusreglementid ON freglements
    FOR EACH ROW WHEN (OLD.fchequeid IS DISTINCT FROM NEW.fchequeid OR OLD.statusreglementid <> NEW.statusreglementid)
    EXECUTE FUNCTION galvalia_freglements_cheque();
