-- Header totals kept up to date by the database. Load after 01-tables.sql, 02-views.sql and 03-data.sql.
--
-- The program never writes the totals of a document header itself: it saves the lines (often by raw
-- SQL, e.g. "update detcbls set ... where cblid={0}") and the payments, then reads the header back
-- (totalttc, netapayer, acompte, ...). So:
--   * a change of a document's lines recomputes that header's totals from all its lines; netapayer
--     is then totalttc minus the stored acompte;
--   * a payment added, changed or removed (creglements/creglementdets, freglements/freglementdets)
--     adds its amount to, or takes it off, the acompte (what has been paid) of the document it names
--     by typeid + documentid, and netapayer follows (a bounced payment settled later, typeid 77: its
--     acompteimpaye);
--   * a withholding (detcretenues, detfretenues) counts as paid on the invoice or credit note it
--     names, as a payment does, and its rspaye follows (see "Withholdings" below);
--   * a client's loyalty points follow its tickets and vouchers (see "Loyalty points" below);
--   * a deposit slip's amounts (bordereaus.montant, montantreel) follow the payments it holds, as a
--     header follows its lines (see "Deposit slips" below);
--   * a production sheet's unit cost follows its lines (see "Production sheets" below).
-- No trigger sits on the headers themselves: what the program writes there itself (rounding a
-- ticket, "update cbls set transfere=true,acompte=0", the acompte an invoice made from a till ticket
-- starts with, the exceptional discount, the supplier corrections) stays as it writes it, and
-- payments move the stored acompte from there. The one exception is a production sheet's quantity,
-- which its unit cost is divided by (the program writes no cost there).

-- ---------------------------------------------------------------------------------------------------
-- Payments.
-- A payment names its document either on its header (creglements.typeid/documentid, one document)
-- or on its detail rows (creglementdets, several documents; the header then has documentid 0), and
-- the program counts both (Mycalcul.ImpressionFacture.cs, Mycalcul.ImpressionBonLivraison.cs: "Payments come from two sources").
-- montant holds cash plus withholding; a credit note used in the payment is held apart in montantav
-- (creglementViewModel.cs: "allocated 800, rs 20, credit 100 gives montant 720, montantrs 20,
-- montantav 100"), so the document is paid montant + montantav. On an invoice (typeid 0) the
-- withholding part (montantrs) is counted with the invoice's other withholdings (see below), so
-- the payment itself adds montant - montantrs + montantav.
-- typeid: 0 invoice, 1 ticket, 2 delivery note, 3 order, 4 unallocated advance (documentid 0), or
-- on a detail row naming an invoice, the part of a type-4 payment that the payment window spreads
-- over the client's oldest open invoices (creglementwindow.AjoutReglement.cs addrow0, case 4)
-- (creglementViewModel.cs Typereglements and remplir_gridreglementdet, reglementccommandedetViewModel.cs),
-- 77 on a detail row, a bounced payment (creglements, statusreglementid 4) that it settles
-- (creglementimpayeView.xaml.cs bvalider_Click, creglementwindow.AjoutReglement.cs case 77): what has been
-- settled of it is its acompteimpaye, what is still owed montantnet - acompteimpaye.
-- The credit note used is named by documentavid: with typeid 0 a customer credit note (cavoirs), with
-- typeid 2 a customer return (cbrs), on the supplier side likewise (favoirs, fbrs); or by a detail
-- row's documentid with typeid 5 (cavoirs) or 6 (cbrs), montant the part used, as the payment window
-- writes the credits it uses or refunds (creglementwindow.AjoutReglement.cs addrow0, Ristourne AV/BR; on the
-- supplier side favoirs, fbrs: freglementwindow.AjoutReglement.cs). Its acompte is what has been used of it
-- (montantav, or montant) and netapayer what is left
-- (creglementViewModel.cs/freglementViewModel.cs list them with dejapaye = acompte, resteapaye =
-- totalttc - acompte, and offer only those with netapayer > 0).
-- ---------------------------------------------------------------------------------------------------

-- Adds p_amount (negative to take it off) to what customer document p_typeid/p_documentid has been
-- paid. Tickets, delivery notes and orders once invoiced (transfere) are left alone: the program
-- zeroes their acompte itself and moves their payments to the invoice ("update cbls set
-- transfere=true,acompte=0" then "update creglements set typeid=0,documentid=<invoice>";
-- cfacturationblViewModel.cs, cfacturationticketViewModel.cs, masterfactViewModel.CreationFacture.cs).
-- An invoice's net to pay also takes off its exceptional discount (editremiseexcepview.xaml.cs:
-- netapayer = totalttc - vremiseexcep - acompte).
CREATE FUNCTION galvalia_customer_document_paid(p_typeid integer, p_documentid bigint, p_amount numeric) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF p_documentid IS NULL OR p_documentid <= 0 OR p_amount = 0 THEN
        RETURN;
    END IF;
    CASE p_typeid
        WHEN 0, 4 THEN
            UPDATE cfactures SET acompte = acompte + p_amount, netapayer = totalttc - vremiseexcep - (acompte + p_amount)
            WHERE cfactureid = p_documentid;
        WHEN 1 THEN
            UPDATE ctickets SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE cticketid = p_documentid AND NOT transfere;
        WHEN 2 THEN
            UPDATE cbls SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE cblid = p_documentid AND NOT transfere;
        WHEN 3 THEN
            UPDATE ccommandes SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE ccommandeid = p_documentid AND NOT transfere;
        WHEN 77 THEN
            UPDATE creglements SET acompteimpaye = acompteimpaye + p_amount
            WHERE creglementid = p_documentid;
        WHEN 5 THEN
            PERFORM galvalia_customer_credit_used(0, p_documentid, p_amount);
        WHEN 6 THEN
            PERFORM galvalia_customer_credit_used(2, p_documentid, p_amount);
        ELSE
            NULL;
    END CASE;
END $$;

-- Adds p_amount to what has been used of the customer credit note a payment names in documentavid.
CREATE FUNCTION galvalia_customer_credit_used(p_typeid integer, p_creditid bigint, p_amount numeric) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF p_creditid IS NULL OR p_creditid <= 0 OR p_amount = 0 THEN
        RETURN;
    END IF;
    CASE p_typeid
        WHEN 0 THEN
            UPDATE cavoirs SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE cavoirid = p_creditid;
        WHEN 2 THEN
            UPDATE cbrs SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE cbrid = p_creditid;
        ELSE
            NULL;
    END CASE;
END $$;

-- Supplier side: typeid 0 invoice (its credit notes: favoirs), 2 delivery note (freglementViewModel.cs,
-- reglementfbldetViewModel.cs, freglementfact.xaml.cs), 3 order (freglementViewModel.cs Typereglements
-- case 3, orders not transferred with netapayer > 0), 4 on a detail row naming an invoice as on the
-- customer side (freglementwindow.AjoutReglement.cs addrow0, case 4), 5 and 6 a credit note and a return
-- used, as on the customer side; netapayer = totalttc - acompte
-- (masterremiseViewModel.cs).
CREATE FUNCTION galvalia_supplier_document_paid(p_typeid integer, p_documentid bigint, p_amount numeric) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF p_documentid IS NULL OR p_documentid <= 0 OR p_amount = 0 THEN
        RETURN;
    END IF;
    CASE p_typeid
        WHEN 0, 4 THEN
            UPDATE ffactures SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE ffactureid = p_documentid;
        WHEN 2 THEN
            UPDATE fbls SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE fblid = p_documentid;
        WHEN 3 THEN
            UPDATE fcommandes SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE fcommandeid = p_documentid AND NOT transfere;
        WHEN 5 THEN
            PERFORM galvalia_supplier_credit_used(0, p_documentid, p_amount);
        WHEN 6 THEN
            PERFORM galvalia_supplier_credit_used(2, p_documentid, p_amount);
        ELSE
            NULL;
    END CASE;
END $$;

CREATE FUNCTION galvalia_supplier_credit_used(p_typeid integer, p_creditid bigint, p_amount numeric) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF p_creditid IS NULL OR p_creditid <= 0 OR p_amount = 0 THEN
        RETURN;
    END IF;
    CASE p_typeid
        WHEN 0 THEN
            UPDATE favoirs SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE favoirid = p_creditid;
        WHEN 2 THEN
            UPDATE fbrs SET acompte = acompte + p_amount, netapayer = totalttc - (acompte + p_amount)
            WHERE fbrid = p_creditid;
        ELSE
            NULL;
    END CASE;
END $$;

-- ---------------------------------------------------------------------------------------------------
-- Withholdings. The withholding a customer keeps back on an invoice (retenue a la source) counts as
-- paid on it. The program records it in one of two ways:
--   * on the payment itself, montantrs of a payment row naming the invoice (typeid 0), its montant
--     holding cash plus withholding (creglementViewModel.cs SaveCore, freglementViewModel.cs);
--   * in withholding rows (cretenues/detcretenues, fretenues/detfretenues) naming the invoice or
--     credit note (cfactureid/cavoirid, ffactureid/favoirid), the payment's rows then holding the cash
--     alone: the payment windows take the withholding off the invoice's balance before giving it the
--     cash ("item4.netapayer -= keyValuePair2.Value", creglementwindow.AjoutReglement.cs:444; creglementwindow.ValidationReglement.cs,
--     freglementwindow.AjoutReglement.cs, freglementfact.xaml.cs), the withholding screens spread a payment's
--     withholding over invoices (cretenueview.xaml.cs, fretenueview.xaml.cs).
-- reglementcfacturedetViewModel.cs does both for one payment; its withholding rows are then not
-- counted again on the invoice the payment names.
-- rspaye is the withholding paid on the document: the payment screens offer an invoice's
-- withholding only while rspaye is 0 (creglementViewModel.cs, freglementViewModel.cs,
-- creglementwindow.AjoutReglement.cs), the withholding screens while rspaye < totalrs, and show what is left
-- as totalrs - rspaye (cretenueview.xaml.cs, fretenueview.xaml.cs). The acompte holds it with the
-- payments: a change of rspaye moves acompte and netapayer by as much.
-- ---------------------------------------------------------------------------------------------------

-- Recomputes the withholding paid (rspaye) on customer invoice p_cfactureid and credit note
-- p_cavoirid (either may be null) from its payments and withholding rows.
CREATE FUNCTION galvalia_customer_withholding(p_cfactureid bigint, p_cavoirid bigint) RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v numeric;
BEGIN
    IF p_cfactureid > 0 THEN
        SELECT COALESCE((SELECT sum(montantrs) FROM creglements WHERE typeid = 0 AND documentid = p_cfactureid), 0)
             + COALESCE((SELECT sum(montantrs) FROM creglementdets WHERE typeid = 0 AND documentid = p_cfactureid), 0)
             + COALESCE((SELECT sum(d.montant) FROM detcretenues d JOIN cretenues w ON w.cretenueid = d.cretenueid
                         WHERE d.cfactureid = p_cfactureid
                         AND NOT EXISTS (SELECT 1 FROM creglements r WHERE r.creglementid = w.creglementid
                                         AND r.typeid = 0 AND r.documentid = p_cfactureid AND r.montantrs <> 0)
                         AND NOT EXISTS (SELECT 1 FROM creglementdets r WHERE r.creglementid = w.creglementid
                                         AND r.typeid = 0 AND r.documentid = p_cfactureid AND r.montantrs <> 0)), 0)
        INTO v;
        UPDATE cfactures SET acompte = acompte + v - rspaye,
                             netapayer = totalttc - vremiseexcep - (acompte + v - rspaye), rspaye = v
        WHERE cfactureid = p_cfactureid AND rspaye <> v;
    END IF;
    IF p_cavoirid > 0 THEN
        SELECT COALESCE(sum(montant), 0) INTO v FROM detcretenues WHERE cavoirid = p_cavoirid;
        UPDATE cavoirs SET acompte = acompte + v - rspaye, netapayer = totalttc - (acompte + v - rspaye), rspaye = v
        WHERE cavoirid = p_cavoirid AND rspaye <> v;
    END IF;
END $$;

-- Supplier side: invoices (ffactures, paid by freglements/freglementdets) and credit notes (favoirs).
CREATE FUNCTION galvalia_supplier_withholding(p_ffactureid bigint, p_favoirid bigint) RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v numeric;
BEGIN
    IF p_ffactureid > 0 THEN
        SELECT COALESCE((SELECT sum(montantrs) FROM freglements WHERE typeid = 0 AND documentid = p_ffactureid), 0)
             + COALESCE((SELECT sum(montantrs) FROM freglementdets WHERE typeid = 0 AND documentid = p_ffactureid), 0)
             + COALESCE((SELECT sum(d.montant) FROM detfretenues d JOIN fretenues w ON w.fretenueid = d.fretenueid
                         WHERE d.ffactureid = p_ffactureid
                         AND NOT EXISTS (SELECT 1 FROM freglements r WHERE r.freglementid = w.freglementid
                                         AND r.typeid = 0 AND r.documentid = p_ffactureid AND r.montantrs <> 0)
                         AND NOT EXISTS (SELECT 1 FROM freglementdets r WHERE r.freglementid = w.freglementid
                                         AND r.typeid = 0 AND r.documentid = p_ffactureid AND r.montantrs <> 0)), 0)
        INTO v;
        UPDATE ffactures SET acompte = acompte + v - rspaye, netapayer = totalttc - (acompte + v - rspaye), rspaye = v
        WHERE ffactureid = p_ffactureid AND rspaye <> v;
    END IF;
    IF p_favoirid > 0 THEN
        SELECT COALESCE(sum(montant), 0) INTO v FROM detfretenues WHERE favoirid = p_favoirid;
        UPDATE favoirs SET acompte = acompte + v - rspaye, netapayer = totalttc - (acompte + v - rspaye), rspaye = v
        WHERE favoirid = p_favoirid AND rspaye <> v;
    END IF;
END $$;

-- creglements and creglementdets (both carry typeid, documentid, documentavid, montant, montantrs,
-- montantav): the old row is taken off, the new one added, then the withholding of the invoices they
-- name is recomputed.
CREATE FUNCTION galvalia_creglements_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_customer_document_paid(OLD.typeid, OLD.documentid,
            -(OLD.montant - CASE WHEN OLD.typeid = 0 THEN OLD.montantrs ELSE 0 END + OLD.montantav));
        PERFORM galvalia_customer_credit_used(OLD.typeid, OLD.documentavid, -OLD.montantav);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_customer_document_paid(NEW.typeid, NEW.documentid,
            NEW.montant - CASE WHEN NEW.typeid = 0 THEN NEW.montantrs ELSE 0 END + NEW.montantav);
        PERFORM galvalia_customer_credit_used(NEW.typeid, NEW.documentavid, NEW.montantav);
    END IF;
    IF TG_OP IN ('UPDATE', 'DELETE') AND OLD.typeid = 0 THEN
        PERFORM galvalia_customer_withholding(OLD.documentid, NULL);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') AND NEW.typeid = 0 THEN
        PERFORM galvalia_customer_withholding(NEW.documentid, NULL);
    END IF;
    RETURN NULL;
END $$;

-- freglements and freglementdets
CREATE FUNCTION galvalia_freglements_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_supplier_document_paid(OLD.typeid, OLD.documentid,
            -(OLD.montant - CASE WHEN OLD.typeid = 0 THEN OLD.montantrs ELSE 0 END + OLD.montantav));
        PERFORM galvalia_supplier_credit_used(OLD.typeid, OLD.documentavid, -OLD.montantav);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_supplier_document_paid(NEW.typeid, NEW.documentid,
            NEW.montant - CASE WHEN NEW.typeid = 0 THEN NEW.montantrs ELSE 0 END + NEW.montantav);
        PERFORM galvalia_supplier_credit_used(NEW.typeid, NEW.documentavid, NEW.montantav);
    END IF;
    IF TG_OP IN ('UPDATE', 'DELETE') AND OLD.typeid = 0 THEN
        PERFORM galvalia_supplier_withholding(OLD.documentid, NULL);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') AND NEW.typeid = 0 THEN
        PERFORM galvalia_supplier_withholding(NEW.documentid, NULL);
    END IF;
    RETURN NULL;
END $$;

-- detcretenues and detfretenues: the documents the old and the new row name.
CREATE FUNCTION galvalia_detcretenues_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_customer_withholding(OLD.cfactureid, OLD.cavoirid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_customer_withholding(NEW.cfactureid, NEW.cavoirid);
    END IF;
    RETURN NULL;
END $$;

CREATE FUNCTION galvalia_detfretenues_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_supplier_withholding(OLD.ffactureid, OLD.favoirid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_supplier_withholding(NEW.ffactureid, NEW.favoirid);
    END IF;
    RETURN NULL;
END $$;

-- A return ticket is settled by its refund: the cash refund (depenses.cticketid, montant) or the
-- credit note issued for it (cavoirs.cticketid, totalttc). The till expects netapayer 0 once either
-- exists and the return open again once it is removed (caisseViewModel.ReglementRemise.cs Savereglementdet and
-- OpenReglemntPanel, caisseViewModel.SaveTicket.cs Genereravoire/Genererdepense); when a credit note is
-- partly used the till splits it into two notes of the same cticketid whose totals add up to the
-- first (creglementcaisseViewModel.cs). A refund counts as a negative payment of the ticket.
CREATE FUNCTION galvalia_depenses_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_customer_document_paid(1, OLD.cticketid, OLD.montant);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_customer_document_paid(1, NEW.cticketid, -NEW.montant);
    END IF;
    RETURN NULL;
END $$;

CREATE FUNCTION galvalia_cavoirs_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_customer_document_paid(1, OLD.cticketid, OLD.totalttc);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_customer_document_paid(1, NEW.cticketid, -NEW.totalttc);
    END IF;
    RETURN NULL;
END $$;

CREATE TRIGGER creglements_paid AFTER INSERT OR DELETE ON creglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_creglements_changed();
CREATE TRIGGER creglements_paid_update AFTER UPDATE ON creglements
    FOR EACH ROW WHEN ((OLD.typeid, OLD.documentid, OLD.documentavid, OLD.montant, OLD.montantrs, OLD.montantav)
                       IS DISTINCT FROM (NEW.typeid, NEW.documentid, NEW.documentavid, NEW.montant, NEW.montantrs, NEW.montantav))
    EXECUTE FUNCTION galvalia_creglements_changed();

CREATE TRIGGER creglementdets_paid AFTER INSERT OR DELETE ON creglementdets
    FOR EACH ROW EXECUTE FUNCTION galvalia_creglements_changed();
CREATE TRIGGER creglementdets_paid_update AFTER UPDATE ON creglementdets
    FOR EACH ROW WHEN ((OLD.typeid, OLD.documentid, OLD.documentavid, OLD.montant, OLD.montantrs, OLD.montantav)
                       IS DISTINCT FROM (NEW.typeid, NEW.documentid, NEW.documentavid, NEW.montant, NEW.montantrs, NEW.montantav))
    EXECUTE FUNCTION galvalia_creglements_changed();

CREATE TRIGGER freglements_paid AFTER INSERT OR DELETE ON freglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_freglements_changed();
CREATE TRIGGER freglements_paid_update AFTER UPDATE ON freglements
    FOR EACH ROW WHEN ((OLD.typeid, OLD.documentid, OLD.documentavid, OLD.montant, OLD.montantrs, OLD.montantav)
                       IS DISTINCT FROM (NEW.typeid, NEW.documentid, NEW.documentavid, NEW.montant, NEW.montantrs, NEW.montantav))
    EXECUTE FUNCTION galvalia_freglements_changed();

CREATE TRIGGER freglementdets_paid AFTER INSERT OR DELETE ON freglementdets
    FOR EACH ROW EXECUTE FUNCTION galvalia_freglements_changed();
CREATE TRIGGER freglementdets_paid_update AFTER UPDATE ON freglementdets
    FOR EACH ROW WHEN ((OLD.typeid, OLD.documentid, OLD.documentavid, OLD.montant, OLD.montantrs, OLD.montantav)
                       IS DISTINCT FROM (NEW.typeid, NEW.documentid, NEW.documentavid, NEW.montant, NEW.montantrs, NEW.montantav))
    EXECUTE FUNCTION galvalia_freglements_changed();

CREATE TRIGGER detcretenues_paid AFTER INSERT OR DELETE ON detcretenues
    FOR EACH ROW EXECUTE FUNCTION galvalia_detcretenues_changed();
CREATE TRIGGER detcretenues_paid_update AFTER UPDATE ON detcretenues
    FOR EACH ROW WHEN ((OLD.cretenueid, OLD.cfactureid, OLD.cavoirid, OLD.montant)
                       IS DISTINCT FROM (NEW.cretenueid, NEW.cfactureid, NEW.cavoirid, NEW.montant))
    EXECUTE FUNCTION galvalia_detcretenues_changed();

CREATE TRIGGER detfretenues_paid AFTER INSERT OR DELETE ON detfretenues
    FOR EACH ROW EXECUTE FUNCTION galvalia_detfretenues_changed();
CREATE TRIGGER detfretenues_paid_update AFTER UPDATE ON detfretenues
    FOR EACH ROW WHEN ((OLD.fretenueid, OLD.ffactureid, OLD.favoirid, OLD.montant)
                       IS DISTINCT FROM (NEW.fretenueid, NEW.ffactureid, NEW.favoirid, NEW.montant))
    EXECUTE FUNCTION galvalia_detfretenues_changed();

CREATE TRIGGER depenses_ticket_refund AFTER INSERT OR DELETE ON depenses
    FOR EACH ROW EXECUTE FUNCTION galvalia_depenses_changed();
CREATE TRIGGER depenses_ticket_refund_update AFTER UPDATE ON depenses
    FOR EACH ROW WHEN ((OLD.cticketid, OLD.montant) IS DISTINCT FROM (NEW.cticketid, NEW.montant))
    EXECUTE FUNCTION galvalia_depenses_changed();

CREATE TRIGGER cavoirs_ticket_refund AFTER INSERT OR DELETE ON cavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_cavoirs_changed();
CREATE TRIGGER cavoirs_ticket_refund_update AFTER UPDATE ON cavoirs
    FOR EACH ROW WHEN ((OLD.cticketid, OLD.totalttc) IS DISTINCT FROM (NEW.cticketid, NEW.totalttc))
    EXECUTE FUNCTION galvalia_cavoirs_changed();

-- ---------------------------------------------------------------------------------------------------
-- Loyalty points. The till reads the client back after a payment and offers a voucher once its
-- pointfidelite reaches the threshold (caisseViewModel.ReglementRemise.cs, creglementcaisseViewModel.cs,
-- Mycalcul.cs Generebonachat); the till's client panel and list show them. The program records
-- each ticket's points (ctickets.totalfidelite, a return's negative, from its lines above) and
-- the points a voucher uses (bonachats.totalfidelite: Mycalcul.cs Generebonachat,
-- masterfideliteViewModel.cs). So cumulfidelite = pointfideliteinitial + the points of the client's
-- tickets, and pointfidelite = cumulfidelite - the points of its vouchers, recomputed whenever the
-- client row is written (its initial points, or a save of the whole row) and whenever a ticket or
-- voucher of it changes.
-- ---------------------------------------------------------------------------------------------------

CREATE FUNCTION galvalia_clients_points() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    NEW.cumulfidelite := NEW.pointfideliteinitial
        + COALESCE((SELECT sum(totalfidelite) FROM ctickets WHERE clientid = NEW.clientid), 0);
    NEW.pointfidelite := NEW.cumulfidelite
        - COALESCE((SELECT sum(totalfidelite) FROM bonachats WHERE clientid = NEW.clientid), 0);
    RETURN NEW;
END $$;

-- ctickets and bonachats: the client the old and the new row name is written again, which
-- recomputes its points; a row without points changes none (a new ticket, or the till setting the
-- client of a ticket before its lines: "update ctickets set clientid=...", caisseViewModel.Refresh.cs).
CREATE FUNCTION galvalia_client_points_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') AND OLD.totalfidelite <> 0 THEN
        UPDATE clients SET pointfidelite = pointfidelite WHERE clientid = OLD.clientid;
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') AND NEW.totalfidelite <> 0
       AND NOT (TG_OP = 'UPDATE' AND NEW.clientid = OLD.clientid AND OLD.totalfidelite <> 0) THEN
        UPDATE clients SET pointfidelite = pointfidelite WHERE clientid = NEW.clientid;
    END IF;
    RETURN NULL;
END $$;

CREATE TRIGGER clients_points BEFORE INSERT OR UPDATE OF pointfideliteinitial, cumulfidelite, pointfidelite ON clients
    FOR EACH ROW EXECUTE FUNCTION galvalia_clients_points();

CREATE TRIGGER ctickets_points AFTER INSERT OR DELETE ON ctickets
    FOR EACH ROW EXECUTE FUNCTION galvalia_client_points_changed();
CREATE TRIGGER ctickets_points_update AFTER UPDATE ON ctickets
    FOR EACH ROW WHEN ((OLD.clientid, OLD.totalfidelite) IS DISTINCT FROM (NEW.clientid, NEW.totalfidelite))
    EXECUTE FUNCTION galvalia_client_points_changed();

CREATE TRIGGER bonachats_points AFTER INSERT OR DELETE ON bonachats
    FOR EACH ROW EXECUTE FUNCTION galvalia_client_points_changed();
CREATE TRIGGER bonachats_points_update AFTER UPDATE ON bonachats
    FOR EACH ROW WHEN ((OLD.clientid, OLD.totalfidelite) IS DISTINCT FROM (NEW.clientid, NEW.totalfidelite))
    EXECUTE FUNCTION galvalia_client_points_changed();

-- ---------------------------------------------------------------------------------------------------
-- Header totals from the lines. A line holds totalht (gross HT), totalhtnet (HT after its discount),
-- vtaxe1 (DC), vtaxe2 (FODEC), vtva, totalttc (gross TTC) and totalttcnet (TTC after discount,
-- = totalhtnet + vtaxe1 + vtaxe2 + vtva; cblViewModel.cs, masterremiseViewModel.cs). A global
-- discount is spread over the lines by the program (masterremiseViewModel.cs, MyPopupRemiseViewModel.cs),
-- so the header only reports it:
--   totalqte = sum qte, totalbrutht = sum totalht, totalnetht = sum totalhtnet,
--   vremise = totalbrutht - totalnetht (the HT discount: the invoice print shows Total HT, Remise,
--   TotalNet HT; the amount mode of masterremise is "a discount before tax" on the summed totalht),
--   remise = vremise * 100 / totalbrutht,
--   totaldc = sum vtaxe1, totalfodec = sum vtaxe2, totaltva = sum vtva,
--   totalttc = sum totalttcnet, plus droittimbre on quotes, invoices and credit notes ("the stamp
--   is not in the lines": masterremiseViewModel.cs, detailventeViewModel.FichesuiveuseSuspensionRemise.cs, Mycalcul.ImpressionFacture.cs
--   and Mycalcul.ImpressionAvoirs.cs print "Timbre" before "Net a Payer" = totalttc), plus correction on the
--   supplier delivery notes, return notes, invoices and credit notes (masterremiseViewModel.cs:
--   totalttc = sum totalttcnet [+ timbre] + correction, netapayer = totalttc - acompte),
--   netapayer = totalttc - acompte (acompte as stored),
--   margins as the ticket journal computes them (cticket.cs GetJournalCticketInfo, detcbl.cs):
--   totalhtachat = sum htachat * qte, margeht = totalnetht - totalhtachat,
--   pmargeht = margeht * 100 / totalhtachat (100 when totalhtachat is 0), and the same in TTC.
-- Quotients and products are rounded to 6 decimals (the program's Math.Round(..., 6)) so that they
-- fit a .NET decimal.
-- ---------------------------------------------------------------------------------------------------

-- Tickets: a return line (retour) counts negative (detcticket.cs GetProduitInfo: "summing rows nets
-- returns against sales"; a return ticket has netapayer < 0, caisseViewModel.ReglementRemise.cs). The till's global
-- discount is on TTC: totalavremise is the TTC before discount, vremise = totalavremise - totalttc
-- (cticket.cs: totalbrutttc = totalttc + vremise; MyPopupRemiseViewModel.cs turns vremise into a
-- percentage of totalavremise; ClotureCaisse.cs: discount = totalavremise - totalttc). The header is a
-- return (retour) when it holds a return line.
CREATE FUNCTION galvalia_cticket_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ctickets h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        totaltva = s.tva,
        totalavremise = s.ttc,
        totalttc = s.ttcnet,
        vremise = s.ttc - s.ttcnet,
        remise = CASE WHEN s.ttc <> 0 THEN round((s.ttc - s.ttcnet) * 100 / s.ttc, 6) ELSE 0 END,
        totalfidelite = s.fidelite,
        totalhtachat = s.htachat,
        totalttcachat = s.ttcachat,
        margeht = s.htnet - s.htachat,
        margettc = s.ttcnet - s.ttcachat,
        pmargeht = CASE WHEN s.htachat > 0 THEN round((s.htnet - s.htachat) * 100 / s.htachat, 6) ELSE 100 END,
        pmargettc = CASE WHEN s.ttcachat > 0 THEN round((s.ttcnet - s.ttcachat) * 100 / s.ttcachat, 6) ELSE 100 END,
        retour = s.retour,
        netapayer = s.ttcnet - h.acompte
    FROM (SELECT COALESCE(sum(CASE WHEN retour THEN -qte ELSE qte END), 0) AS qte,
                 COALESCE(sum(CASE WHEN retour THEN -totalht ELSE totalht END), 0) AS ht,
                 COALESCE(sum(CASE WHEN retour THEN -totalhtnet ELSE totalhtnet END), 0) AS htnet,
                 COALESCE(sum(CASE WHEN retour THEN -vtva ELSE vtva END), 0) AS tva,
                 COALESCE(sum(CASE WHEN retour THEN -totalttc ELSE totalttc END), 0) AS ttc,
                 COALESCE(sum(CASE WHEN retour THEN -totalttcnet ELSE totalttcnet END), 0) AS ttcnet,
                 COALESCE(sum(CASE WHEN retour THEN -totalfidelite ELSE totalfidelite END), 0) AS fidelite,
                 round(COALESCE(sum(CASE WHEN retour THEN -htachat * qte ELSE htachat * qte END), 0), 6) AS htachat,
                 round(COALESCE(sum(CASE WHEN retour THEN -ttcachat * qte ELSE ttcachat * qte END), 0), 6) AS ttcachat,
                 COALESCE(bool_or(retour), false) AS retour
          FROM detctickets WHERE cticketid = p_id) s
    WHERE h.cticketid = p_id;
END $$;

-- Customer delivery notes (no stamp duty column)
CREATE FUNCTION galvalia_cbl_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cbls h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet,
        netapayer = s.ttcnet - h.acompte,
        totalhtachat = s.htachat,
        totalttcachat = s.ttcachat,
        margeht = s.htnet - s.htachat,
        margettc = s.ttcnet - s.ttcachat,
        pmargeht = CASE WHEN s.htachat > 0 THEN round((s.htnet - s.htachat) * 100 / s.htachat, 6) ELSE 100 END,
        pmargettc = CASE WHEN s.ttcachat > 0 THEN round((s.ttcnet - s.ttcachat) * 100 / s.ttcachat, 6) ELSE 100 END
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet,
                 round(COALESCE(sum(htachat * qte), 0), 6) AS htachat,
                 round(COALESCE(sum(ttcachat * qte), 0), 6) AS ttcachat
          FROM detcbls WHERE cblid = p_id) s
    WHERE h.cblid = p_id;
END $$;

-- BL Transport (cblts): the delivery note's sums, with only the columns cblts has (no DC, FODEC or margins)
CREATE FUNCTION galvalia_cblt_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cblts h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaltva = s.tva,
        totalttc = s.ttcnet,
        netapayer = s.ttcnet - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detcblts WHERE cbltid = p_id) s
    WHERE h.cbltid = p_id;
END $$;

-- Customer invoices: stamp duty on top of the lines; the net to pay also takes off the exceptional
-- discount (editremiseexcepview.xaml.cs); the withholding is totalttc * tauxrs / 100 + totaltva *
-- retenuetva / 100 (cfactureViewModel.cs SaveCore).
CREATE FUNCTION galvalia_cfacture_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cfactures h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre,
        netapayer = s.ttcnet + h.droittimbre - h.vremiseexcep - h.acompte,
        totalrs = round((s.ttcnet + h.droittimbre) * h.tauxrs / 100 + s.tva * h.retenuetva / 100, 6),
        totalhtachat = s.htachat,
        totalttcachat = s.ttcachat,
        margeht = s.htnet - s.htachat,
        margettc = s.ttcnet - s.ttcachat,
        pmargeht = CASE WHEN s.htachat > 0 THEN round((s.htnet - s.htachat) * 100 / s.htachat, 6) ELSE 100 END,
        pmargettc = CASE WHEN s.ttcachat > 0 THEN round((s.ttcnet - s.ttcachat) * 100 / s.ttcachat, 6) ELSE 100 END
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet,
                 round(COALESCE(sum(htachat * qte), 0), 6) AS htachat,
                 round(COALESCE(sum(ttcachat * qte), 0), 6) AS ttcachat
          FROM detcfactures WHERE cfactureid = p_id) s
    WHERE h.cfactureid = p_id;
END $$;

-- Customer orders
CREATE FUNCTION galvalia_ccommande_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ccommandes h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet,
        netapayer = s.ttcnet - h.acompte,
        totalhtachat = s.htachat,
        totalttcachat = s.ttcachat,
        margeht = s.htnet - s.htachat,
        margettc = s.ttcnet - s.ttcachat,
        pmargeht = CASE WHEN s.htachat > 0 THEN round((s.htnet - s.htachat) * 100 / s.htachat, 6) ELSE 100 END,
        pmargettc = CASE WHEN s.ttcachat > 0 THEN round((s.ttcnet - s.ttcachat) * 100 / s.ttcachat, 6) ELSE 100 END
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet,
                 round(COALESCE(sum(htachat * qte), 0), 6) AS htachat,
                 round(COALESCE(sum(ttcachat * qte), 0), 6) AS ttcachat
          FROM detccs WHERE ccommandeid = p_id) s
    WHERE h.ccommandeid = p_id;
END $$;

-- Customer quotes: stamp duty on top of the lines; nothing to pay
CREATE FUNCTION galvalia_cdevis_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cdeviss h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre,
        totalhtachat = s.htachat,
        totalttcachat = s.ttcachat,
        margeht = s.htnet - s.htachat,
        margettc = s.ttcnet - s.ttcachat,
        pmargeht = CASE WHEN s.htachat > 0 THEN round((s.htnet - s.htachat) * 100 / s.htachat, 6) ELSE 100 END,
        pmargettc = CASE WHEN s.ttcachat > 0 THEN round((s.ttcnet - s.ttcachat) * 100 / s.ttcachat, 6) ELSE 100 END
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet,
                 round(COALESCE(sum(htachat * qte), 0), 6) AS htachat,
                 round(COALESCE(sum(ttcachat * qte), 0), 6) AS ttcachat
          FROM detcdeviss WHERE cdevisid = p_id) s
    WHERE h.cdevisid = p_id;
END $$;

-- Customer credit notes: stamp duty on top of the lines
CREATE FUNCTION galvalia_cavoir_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cavoirs h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre,
        netapayer = s.ttcnet + h.droittimbre - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detcavoirs WHERE cavoirid = p_id) s
    WHERE h.cavoirid = p_id;
END $$;

-- Customer returns
CREATE FUNCTION galvalia_cbr_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE cbrs h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet,
        netapayer = s.ttcnet - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detcbrs WHERE cbrid = p_id) s
    WHERE h.cbrid = p_id;
END $$;

-- Supplier delivery notes: correction on top of the lines
CREATE FUNCTION galvalia_fbl_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE fbls h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.correction,
        netapayer = s.ttcnet + h.correction - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detfbls WHERE fblid = p_id) s
    WHERE h.fblid = p_id;
END $$;

-- Supplier invoices: stamp duty and correction on top of the lines; the withholding is
-- (totalttc - droittimbre) * tauxrs / 100, never negative (ffactureViewModel.cs SaveCore)
CREATE FUNCTION galvalia_ffacture_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ffactures h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre + h.correction,
        netapayer = s.ttcnet + h.droittimbre + h.correction - h.acompte,
        totalrs = round(GREATEST(s.ttcnet + h.correction, 0) * h.tauxrs / 100, 6)
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detffactures WHERE ffactureid = p_id) s
    WHERE h.ffactureid = p_id;
END $$;

-- Supplier orders
CREATE FUNCTION galvalia_fcommande_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE fcommandes h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet,
        netapayer = s.ttcnet - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detfcs WHERE fcommandeid = p_id) s
    WHERE h.fcommandeid = p_id;
END $$;

-- Supplier quotes: stamp duty on top of the lines (detailffactureViewModel.Setparams.cs); nothing to pay
CREATE FUNCTION galvalia_fdevis_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE fdeviss h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detfdeviss WHERE fdevisid = p_id) s
    WHERE h.fdevisid = p_id;
END $$;

-- Supplier credit notes: stamp duty and correction on top of the lines
CREATE FUNCTION galvalia_favoir_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE favoirs h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.droittimbre + h.correction,
        netapayer = s.ttcnet + h.droittimbre + h.correction - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detfavoirs WHERE favoirid = p_id) s
    WHERE h.favoirid = p_id;
END $$;

-- Supplier returns: correction on top of the lines
CREATE FUNCTION galvalia_fbr_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE fbrs h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaldc = s.dc,
        totalfodec = s.fodec,
        totaltva = s.tva,
        totalttc = s.ttcnet + h.correction,
        netapayer = s.ttcnet + h.correction - h.acompte
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtaxe1), 0) AS dc,
                 COALESCE(sum(vtaxe2), 0) AS fodec, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detfbrs WHERE fbrid = p_id) s
    WHERE h.fbrid = p_id;
END $$;

-- Transfers between sites: the same sums, nothing to pay
CREATE FUNCTION galvalia_bontransfert_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE bontransferts h SET
        totalqte = s.qte,
        totalbrutht = s.ht,
        totalnetht = s.htnet,
        vremise = s.ht - s.htnet,
        remise = CASE WHEN s.ht <> 0 THEN round((s.ht - s.htnet) * 100 / s.ht, 6) ELSE 0 END,
        totaltva = s.tva,
        totalttc = s.ttcnet
    FROM (SELECT COALESCE(sum(qte), 0) AS qte, COALESCE(sum(totalht), 0) AS ht,
                 COALESCE(sum(totalhtnet), 0) AS htnet, COALESCE(sum(vtva), 0) AS tva,
                 COALESCE(sum(totalttcnet), 0) AS ttcnet
          FROM detbontransferts WHERE bontransfertid = p_id) s
    WHERE h.bontransfertid = p_id;
END $$;

-- Deposit slips (bordereaus), from the payments they hold (creglements.bordereauid): montant is the sum
-- of their montantnet, montantreel of their slip amounts, montantbordereau where it is above 0, else
-- montantnet (creglement.cs GetfichesuivedetInfo; the slip's grid writes montantbordereau,
-- bordereauview.xaml.cs validermontant). The list, the editor and the print read both
-- (bordereauview.xaml, bordereauViewModel.cs Myprint: montantreel in words).
CREATE FUNCTION galvalia_bordereau_totals(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE bordereaus h SET
        montant = s.net,
        montantreel = s.reel
    FROM (SELECT COALESCE(sum(montantnet), 0) AS net,
                 COALESCE(sum(CASE WHEN montantbordereau > 0 THEN montantbordereau ELSE montantnet END), 0) AS reel
          FROM creglements WHERE bordereauid = p_id) s
    WHERE h.bordereauid = p_id;
END $$;

-- Production sheets: the unit cost of the sheet's output, as the formula screen computes it
-- (nomenclatureViewModel.cs displaycout: material + packaging + the product's frais). Each component
-- line (fichesuiveusedets) and packaging row (emballages) holds its total cost in cout (coutttc in
-- TTC); the sheet's share is that total over its quantity, scaled by units per pack as the lines'
-- own unit costs are (fichesuiveuseViewModel.cs: cout / (qtereel, else qte, else 1) * (qteunitaire,
-- else 1)); frais is copied from the product when the sheet is created and is already per unit.
-- Synthese Production (journalproduit.cs) and Stock/Date read coututotal.
CREATE FUNCTION galvalia_fichesuiveuse_costs(p_id bigint) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE fichesuiveuses h SET
        coutump = s.mp,
        coututtcmp = s.mpttc,
        coutuemb = s.emb,
        coututtcemb = s.embttc,
        coututotal = s.mp + s.emb + h.frais,
        coututtctotal = s.mpttc + s.embttc + h.frais
    FROM (SELECT round(d.cout / q.qte * q.u, 6) AS mp, round(d.coutttc / q.qte * q.u, 6) AS mpttc,
                 round(e.cout / q.qte * q.u, 6) AS emb, round(e.coutttc / q.qte * q.u, 6) AS embttc
          FROM (SELECT CASE WHEN qtereel > 0 THEN qtereel WHEN qte > 0 THEN qte ELSE 1 END AS qte,
                       CASE WHEN qteunitaire > 0 THEN qteunitaire ELSE 1 END AS u
                FROM fichesuiveuses WHERE fichesuiveuseid = p_id) q,
               (SELECT COALESCE(sum(cout), 0) AS cout, COALESCE(sum(coutttc), 0) AS coutttc
                FROM fichesuiveusedets WHERE fichesuiveuseid = p_id) d,
               (SELECT COALESCE(sum(cout), 0) AS cout, COALESCE(sum(coutttc), 0) AS coutttc
                FROM emballages WHERE fichesuiveuseid = p_id) e) s
    WHERE h.fichesuiveuseid = p_id;
END $$;

-- The line trigger: recompute the header the line left and the header it joined. Its arguments name
-- the line's header key (TG_ARGV[0]; a payment's slip, bordereauid, may be null) and the header's
-- totals function (TG_ARGV[1]).
CREATE FUNCTION galvalia_lines_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    old_id bigint;
    new_id bigint;
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        old_id := (to_jsonb(OLD) ->> TG_ARGV[0])::bigint;
        EXECUTE format('SELECT %I($1)', TG_ARGV[1]) USING old_id;
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        new_id := (to_jsonb(NEW) ->> TG_ARGV[0])::bigint;
        IF TG_OP = 'INSERT' OR new_id IS DISTINCT FROM old_id THEN
            EXECUTE format('SELECT %I($1)', TG_ARGV[1]) USING new_id;
        END IF;
    END IF;
    RETURN NULL;
END $$;

-- A line update recomputes its header only when an amount (or the header it belongs to) changed,
-- so saving e.g. qtetrans or ordre leaves the header as it is.
CREATE TRIGGER detctickets_totals AFTER INSERT OR DELETE ON detctickets
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cticketid', 'galvalia_cticket_totals');
CREATE TRIGGER detctickets_totals_update AFTER UPDATE ON detctickets
    FOR EACH ROW WHEN ((OLD.cticketid, OLD.retour, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtva, OLD.totalttc,
                        OLD.totalttcnet, OLD.totalfidelite, OLD.htachat, OLD.ttcachat)
                       IS DISTINCT FROM (NEW.cticketid, NEW.retour, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtva, NEW.totalttc,
                        NEW.totalttcnet, NEW.totalfidelite, NEW.htachat, NEW.ttcachat))
    EXECUTE FUNCTION galvalia_lines_changed('cticketid', 'galvalia_cticket_totals');

CREATE TRIGGER detcbls_totals AFTER INSERT OR DELETE ON detcbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cblid', 'galvalia_cbl_totals');
CREATE TRIGGER detcbls_totals_update AFTER UPDATE ON detcbls
    FOR EACH ROW WHEN ((OLD.cblid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva,
                        OLD.totalttcnet, OLD.htachat, OLD.ttcachat)
                       IS DISTINCT FROM (NEW.cblid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva,
                        NEW.totalttcnet, NEW.htachat, NEW.ttcachat))
    EXECUTE FUNCTION galvalia_lines_changed('cblid', 'galvalia_cbl_totals');

CREATE TRIGGER detcblts_totals AFTER INSERT OR DELETE ON detcblts
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cbltid', 'galvalia_cblt_totals');
CREATE TRIGGER detcblts_totals_update AFTER UPDATE ON detcblts
    FOR EACH ROW WHEN ((OLD.cbltid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.cbltid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('cbltid', 'galvalia_cblt_totals');

CREATE TRIGGER detcfactures_totals AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cfactureid', 'galvalia_cfacture_totals');
CREATE TRIGGER detcfactures_totals_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.cfactureid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva,
                        OLD.totalttcnet, OLD.htachat, OLD.ttcachat)
                       IS DISTINCT FROM (NEW.cfactureid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva,
                        NEW.totalttcnet, NEW.htachat, NEW.ttcachat))
    EXECUTE FUNCTION galvalia_lines_changed('cfactureid', 'galvalia_cfacture_totals');

CREATE TRIGGER detccs_totals AFTER INSERT OR DELETE ON detccs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('ccommandeid', 'galvalia_ccommande_totals');
CREATE TRIGGER detccs_totals_update AFTER UPDATE ON detccs
    FOR EACH ROW WHEN ((OLD.ccommandeid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva,
                        OLD.totalttcnet, OLD.htachat, OLD.ttcachat)
                       IS DISTINCT FROM (NEW.ccommandeid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva,
                        NEW.totalttcnet, NEW.htachat, NEW.ttcachat))
    EXECUTE FUNCTION galvalia_lines_changed('ccommandeid', 'galvalia_ccommande_totals');

CREATE TRIGGER detcdeviss_totals AFTER INSERT OR DELETE ON detcdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cdevisid', 'galvalia_cdevis_totals');
CREATE TRIGGER detcdeviss_totals_update AFTER UPDATE ON detcdeviss
    FOR EACH ROW WHEN ((OLD.cdevisid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva,
                        OLD.totalttcnet, OLD.htachat, OLD.ttcachat)
                       IS DISTINCT FROM (NEW.cdevisid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva,
                        NEW.totalttcnet, NEW.htachat, NEW.ttcachat))
    EXECUTE FUNCTION galvalia_lines_changed('cdevisid', 'galvalia_cdevis_totals');

CREATE TRIGGER detcavoirs_totals AFTER INSERT OR DELETE ON detcavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cavoirid', 'galvalia_cavoir_totals');
CREATE TRIGGER detcavoirs_totals_update AFTER UPDATE ON detcavoirs
    FOR EACH ROW WHEN ((OLD.cavoirid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.cavoirid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('cavoirid', 'galvalia_cavoir_totals');

CREATE TRIGGER detcbrs_totals AFTER INSERT OR DELETE ON detcbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('cbrid', 'galvalia_cbr_totals');
CREATE TRIGGER detcbrs_totals_update AFTER UPDATE ON detcbrs
    FOR EACH ROW WHEN ((OLD.cbrid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.cbrid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('cbrid', 'galvalia_cbr_totals');

CREATE TRIGGER detfbls_totals AFTER INSERT OR DELETE ON detfbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fblid', 'galvalia_fbl_totals');
CREATE TRIGGER detfbls_totals_update AFTER UPDATE ON detfbls
    FOR EACH ROW WHEN ((OLD.fblid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.fblid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('fblid', 'galvalia_fbl_totals');

CREATE TRIGGER detffactures_totals AFTER INSERT OR DELETE ON detffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('ffactureid', 'galvalia_ffacture_totals');
CREATE TRIGGER detffactures_totals_update AFTER UPDATE ON detffactures
    FOR EACH ROW WHEN ((OLD.ffactureid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.ffactureid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('ffactureid', 'galvalia_ffacture_totals');

CREATE TRIGGER detfcs_totals AFTER INSERT OR DELETE ON detfcs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fcommandeid', 'galvalia_fcommande_totals');
CREATE TRIGGER detfcs_totals_update AFTER UPDATE ON detfcs
    FOR EACH ROW WHEN ((OLD.fcommandeid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.fcommandeid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('fcommandeid', 'galvalia_fcommande_totals');

CREATE TRIGGER detfdeviss_totals AFTER INSERT OR DELETE ON detfdeviss
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fdevisid', 'galvalia_fdevis_totals');
CREATE TRIGGER detfdeviss_totals_update AFTER UPDATE ON detfdeviss
    FOR EACH ROW WHEN ((OLD.fdevisid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.fdevisid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('fdevisid', 'galvalia_fdevis_totals');

CREATE TRIGGER detfavoirs_totals AFTER INSERT OR DELETE ON detfavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('favoirid', 'galvalia_favoir_totals');
CREATE TRIGGER detfavoirs_totals_update AFTER UPDATE ON detfavoirs
    FOR EACH ROW WHEN ((OLD.favoirid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.favoirid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('favoirid', 'galvalia_favoir_totals');

CREATE TRIGGER detfbrs_totals AFTER INSERT OR DELETE ON detfbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fbrid', 'galvalia_fbr_totals');
CREATE TRIGGER detfbrs_totals_update AFTER UPDATE ON detfbrs
    FOR EACH ROW WHEN ((OLD.fbrid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtaxe1, OLD.vtaxe2, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.fbrid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtaxe1, NEW.vtaxe2, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('fbrid', 'galvalia_fbr_totals');

CREATE TRIGGER detbontransferts_totals AFTER INSERT OR DELETE ON detbontransferts
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('bontransfertid', 'galvalia_bontransfert_totals');
CREATE TRIGGER detbontransferts_totals_update AFTER UPDATE ON detbontransferts
    FOR EACH ROW WHEN ((OLD.bontransfertid, OLD.qte, OLD.totalht, OLD.totalhtnet, OLD.vtva, OLD.totalttcnet)
                       IS DISTINCT FROM (NEW.bontransfertid, NEW.qte, NEW.totalht, NEW.totalhtnet, NEW.vtva, NEW.totalttcnet))
    EXECUTE FUNCTION galvalia_lines_changed('bontransfertid', 'galvalia_bontransfert_totals');

CREATE TRIGGER creglements_bordereau AFTER INSERT OR DELETE ON creglements
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('bordereauid', 'galvalia_bordereau_totals');
CREATE TRIGGER creglements_bordereau_update AFTER UPDATE ON creglements
    FOR EACH ROW WHEN ((OLD.bordereauid, OLD.montantnet, OLD.montantbordereau)
                       IS DISTINCT FROM (NEW.bordereauid, NEW.montantnet, NEW.montantbordereau))
    EXECUTE FUNCTION galvalia_lines_changed('bordereauid', 'galvalia_bordereau_totals');

-- A production sheet's unit cost follows its component and packaging lines, and its own quantity,
-- units per pack and frais (the costs the function writes do not fire it again).
CREATE TRIGGER fichesuiveusedets_costs AFTER INSERT OR DELETE ON fichesuiveusedets
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fichesuiveuseid', 'galvalia_fichesuiveuse_costs');
CREATE TRIGGER fichesuiveusedets_costs_update AFTER UPDATE ON fichesuiveusedets
    FOR EACH ROW WHEN ((OLD.fichesuiveuseid, OLD.cout, OLD.coutttc) IS DISTINCT FROM (NEW.fichesuiveuseid, NEW.cout, NEW.coutttc))
    EXECUTE FUNCTION galvalia_lines_changed('fichesuiveuseid', 'galvalia_fichesuiveuse_costs');
CREATE TRIGGER emballages_costs AFTER INSERT OR DELETE ON emballages
    FOR EACH ROW EXECUTE FUNCTION galvalia_lines_changed('fichesuiveuseid', 'galvalia_fichesuiveuse_costs');
CREATE TRIGGER emballages_costs_update AFTER UPDATE ON emballages
    FOR EACH ROW WHEN ((OLD.fichesuiveuseid, OLD.cout, OLD.coutttc) IS DISTINCT FROM (NEW.fichesuiveuseid, NEW.cout, NEW.coutttc))
    EXECUTE FUNCTION galvalia_lines_changed('fichesuiveuseid', 'galvalia_fichesuiveuse_costs');
CREATE TRIGGER fichesuiveuses_costs AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN ((OLD.qte, OLD.qtereel, OLD.qteunitaire, OLD.frais) IS DISTINCT FROM (NEW.qte, NEW.qtereel, NEW.qteunitaire, NEW.frais))
    EXECUTE FUNCTION galvalia_lines_changed('fichesuiveuseid', 'galvalia_fichesuiveuse_costs');
