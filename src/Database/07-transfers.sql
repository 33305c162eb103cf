-- Quantities already transferred kept up to date by the database. Load after 01-tables.sql to
-- 06-functions.sql.
--
-- A document line's qtetrans is the quantity of it already carried into a later document. The
-- program reads it wherever it transforms a document (it offers only the lines with qtetrans < qte,
-- each with qte - qtetrans left, and refuses to delete a line whose qte equals its qtetrans), but
-- never writes it: each transfer writes the new lines with the id of the line they come from
-- (e.g. detfbls.detfcid, "Each note line keeps detfcid so it can be traced back to the order line
-- it was delivered from", fcommandeblViewModel.cs). So a line added, changed (its link or its qte)
-- or removed that names a source line recomputes that source line's qtetrans as the sum of the qte
-- of every line that names it, by any of the links below. Nothing else is touched: the source
-- headers' transfere flags stay as the program writes them.
--
-- Likewise a sold or received line's qteretour is the quantity of it already returned: the return
-- screens read it (they offer a line while qteretour < qte, with qte - qteretour left to return, and
-- refuse a return beyond it) and write each return line with the id of the line it returns, but
-- never write qteretour. The same machinery keeps it as the sum of the qte of the return lines that
-- name the line, by the return links listed after the transfer links.
--
-- The links counted are the ones the program writes when it transfers lines and reads back through
-- the source line's qtetrans:
--   sales quote line (detcdeviss) <- order, delivery note and invoice lines (detcdevisid)
--   sales order line (detccs)     <- delivery note and invoice lines (detccid)
--   sales delivery line (detcbls) <- invoice lines (detcblid)
--   till ticket line (detctickets) <- invoice lines (detcticketid)
--   customer return line (detcbrs) <- credit note lines (detcbrid)
--   supplier quote line (detfdeviss) <- supplier order lines (detfdevisid)
--   supplier order line (detfcs)  <- receipt and supplier invoice lines (detfcid)
--   supplier receipt line (detfbls) <- supplier invoice lines (detfblid)
--   supplier return line (detfbrs) <- supplier credit note lines (detfbrid)
-- and, into qteretour:
--   sales delivery line (detcbls)    <- customer return lines (detcbrs.detcblid)
--   sales invoice line (detcfactures) <- customer return lines (detcbrs.detcfactureid)
--   supplier receipt line (detfbls)  <- supplier return lines (detfbrs.detfblid)
--   supplier invoice line (detffactures) <- supplier return lines (detfbrs.detffactureid)
-- (a return counts against the returned line's qteretour, not its qtetrans: a delivery line is
-- offered for return only while qte > qtetrans besides, i.e. not yet all invoiced).
--
-- Likewise an order line's production: its qteplanning is the sum of the qte of the plan lines that
-- name it (detplanningprods.detccid) and its qteprod the sum of the qtereel of its confirmed
-- production sheets (fichesuiveuses.detccid, confirme), as Planning journalier's picker reads them.
--
-- Left out, because the program gives them another meaning or never reads them back:
--   * the qteretour of ticket lines (detctickets) and of detcblts: the till writes a return as a
--     ticket line of its own (retour) naming no sold line (caisseViewModel.SaveTicket.cs), detctickets.venteid
--     and detventeid are written by nothing, no return line names a detcblts line, and no screen
--     reads either qteretour (only the models' projections copy it);
--   * credit note lines naming an invoice line (detcavoirs.detcfactureid; detfavoirs.detffactureid,
--     which nothing writes): a credit note cancels the invoice line rather than carrying it on; the
--     invoice-to-credit-note transfer offers each invoice line's whole qte (detcfacture.cs
--     GetProduitInfo: qtereste = qte; masterfactViewModel.CreationAvoir.cs createavoir case 3), and the product
--     history lists invoice lines with no qtetrans condition (historiqueproduitView.HistoriqueVentes.cs); nor
--     do they count in the invoice line's qteretour, which the return screens weigh against their
--     own return lines only;
--   * quote lines naming a costing line (detcdeviss.detchiffrageid): a costing sheet is copied whole
--     into each new quote (mastertransfertchiffrage.xaml.cs, masterfactViewModel.CreationDevisCommande.cs createcdevis),
--     and nothing reads detchiffrages.qtetrans;
--   * detcbls.detinterventionid (interventions have no qtetrans), and detctickets.detccid and
--     detcblts.detccid, which nothing writes;
--   * detreassorts/detreassorttcs.qtetrans, the quantity to send to a site, which the restocking
--     screens write themselves (reassorttcView.xaml.cs).

-- ---------------------------------------------------------------------------------------------------
-- Sets the qtetrans (or, p_column 'qteretour', the qteretour; 'qteplanning' or 'qteprod', of an
-- order line) of source line p_id of table p_source to the sum of the qte of the lines that name it
-- (for qteprod, the qtereel of its confirmed sheets). Each branch lists the links of one source table
-- with the rules they come from: where the program reads the source's column (first) and where it
-- writes the link (then).
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION galvalia_line_transferred(p_source text, p_id bigint, p_column text DEFAULT 'qtetrans')
RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF p_id IS NULL THEN
        RETURN;
    END IF;
    IF p_column = 'qteretour' THEN
        -- The sales return screen (mvtsventeViewModel.cs) reads both sources' qteretour: afficher
        -- offers the lines with qteretour < qte, remplirdata shows qte - qteretour left to return,
        -- Ajouter_ArticleRetour defaults the quantity to that and refuses one beyond it, as do
        -- OnItemDocumentInfodetPropertyChanged and OnItemitemDetailretourPropertyChanged; save writes
        -- each return line with detcblid or detcfactureid, the line it came from.
        -- inventaireViewModel.MiseajourSelections.cs besides counts the delivery lines after a count as qte - qteretour.
        -- The purchase return screen (mvtsachatViewModel.cs) does the same with detfbls and
        -- detffactures, and its save writes detfbrs.detfblid or detffactureid;
        -- inventaireViewModel.MiseajourSelections.cs counts the receipt lines as qte - qteretour.
        CASE p_source
            WHEN 'detcbls' THEN
                UPDATE detcbls SET qteretour = (SELECT COALESCE(sum(qte), 0) FROM detcbrs WHERE detcblid = p_id)
                WHERE detcblid = p_id;
            WHEN 'detcfactures' THEN
                UPDATE detcfactures SET qteretour = (SELECT COALESCE(sum(qte), 0) FROM detcbrs WHERE detcfactureid = p_id)
                WHERE detcfactureid = p_id;
            WHEN 'detfbls' THEN
                UPDATE detfbls SET qteretour = (SELECT COALESCE(sum(qte), 0) FROM detfbrs WHERE detfblid = p_id)
                WHERE detfblid = p_id;
            WHEN 'detffactures' THEN
                UPDATE detffactures SET qteretour = (SELECT COALESCE(sum(qte), 0) FROM detfbrs WHERE detffactureid = p_id)
                WHERE detffactureid = p_id;
        END CASE;
        RETURN;
    END IF;
    -- Read: detplanningprodview.xaml.cs Ajouter des lignes (suiviecmdprod2s lines with
    -- qte > qteprod + qteplanning), planningprodView "Qté Produite" (vdetplanningprods.qteprod),
    -- suiviecmdprods.qtereste, affectccprodview.xaml.cs (qteprod < qte).
    -- Written: detplanningprods.detccid (detplanningprodview.xaml.cs), fichesuiveuses.detccid
    -- (fichesuiveuseViewModel.cs Mydetccid) and confirme (fichesuiveuseViewModel.cs Fermer,
    -- fichesuiveusedetViewModel.cs Confirmerlot, undone by Annulerconfirmation).
    IF p_column = 'qteplanning' THEN
        UPDATE detccs SET qteplanning = (SELECT COALESCE(sum(qte), 0) FROM detplanningprods WHERE detccid = p_id)
        WHERE detccid = p_id;
        RETURN;
    END IF;
    IF p_column = 'qteprod' THEN
        UPDATE detccs SET qteprod = (SELECT COALESCE(sum(qtereel), 0) FROM fichesuiveuses WHERE detccid = p_id AND confirme)
        WHERE detccid = p_id;
        RETURN;
    END IF;
    CASE p_source
        -- Read: mastertransfert.xaml.cs TableView2_ValidateCell (quantity to transfer 0 to
        -- qte - qtetrans), detcdevis.cs GetProduitInfo (qtereste = qte - qtetrans), which
        -- masterfactViewModel.CreationBL.cs createbl, masterfactViewModel.CreationFacture.cs createfacture and
        -- masterfactViewModel.CreationDevisCommande.cs createcommande (qtereste <= qte - qtetrans) transfer;
        -- cdeviswindowView.xaml.cs (a line with qte = qtetrans is not deleted).
        -- Written: detccs.detcdevisid (masterfactViewModel.CreationDevisCommande.cs createcommande), detcbls.detcdevisid
        -- (masterfactViewModel.CreationBL.cs createbl case 0), detcfactures.detcdevisid
        -- (masterfactViewModel.CreationFacture.cs createfacture case 0); detailtransfertViewModel.RemplirReglementDet.cs lists these
        -- three as a quote's follow-up lines.
        WHEN 'detcdeviss' THEN
            UPDATE detcdeviss SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detccs WHERE detcdevisid = p_id)
                                           + (SELECT COALESCE(sum(qte), 0) FROM detcbls WHERE detcdevisid = p_id)
                                           + (SELECT COALESCE(sum(qte), 0) FROM detcfactures WHERE detcdevisid = p_id)
            WHERE detcdevisid = p_id;
        -- Read: cblcommandeViewModel.cs Transfererbl and Transferer and cblcommandewindow.xaml.cs
        -- (qtereste <= qte - qtetrans), mastertransfert.xaml.cs TableView_ValidateCell and
        -- detcc.cs GetProduitInfo (qtereste = qte - qtetrans) for masterfactViewModel.CreationBL.cs createbl
        -- and masterfactViewModel.CreationFacture.cs createfacture, affectccprodview.xaml.cs (qtetrans < qte).
        -- Written: detcbls.detccid (cblcommandeViewModel.cs, cblcommandewindow.xaml.cs,
        -- masterfactViewModel.CreationBL.cs createbl case 1), detcfactures.detccid (masterfactViewModel.CreationFacture.cs
        -- createfacture case 1); detailtransfertViewModel.RemplirReglementDet.cs lists both as an order's follow-up.
        WHEN 'detccs' THEN
            UPDATE detccs SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detcbls WHERE detccid = p_id)
                                       + (SELECT COALESCE(sum(qte), 0) FROM detcfactures WHERE detccid = p_id)
            WHERE detccid = p_id;
        -- Read: cfacturationblViewModel.cs Transfererbl and Transferer, cblfacturewindow.xaml.cs and
        -- cblFacturationView.xaml.cs (qtereste <= qte - qtetrans, detcbl.cs GetProduitInfo
        -- qtereste = qte - qtetrans), detailventeViewModel.Deletedetail.cs ("bl facturé": a line with
        -- qte = qtetrans is not deleted), mvtsventeViewModel.cs (qte > qtetrans),
        -- historiqueproduitView.HistoriqueVentes.cs (lines with qtetrans < qte).
        -- Written: detcfactures.detcblid (cfacturationblViewModel.cs, cblfacturewindow.xaml.cs,
        -- masterfactViewModel.CreationFacture.cs createfacture case 2, importfactureViewModel.cs).
        WHEN 'detcbls' THEN
            UPDATE detcbls SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detcfactures WHERE detcblid = p_id)
            WHERE detcblid = p_id;
        -- Read: cticketwindowView.xaml.cs (a line with qte = qtetrans is not deleted),
        -- historiqueproduitView.HistoriqueVentes.cs (ticket lines with qtetrans < qte).
        -- Written: detcfactures.detcticketid (cticketViewModel.cs, cfacturationticketViewModel.cs,
        -- cticketfactureView.xaml.cs, caisseViewModel.PopupGenererFacture.cs, importticketViewModel.cs).
        WHEN 'detctickets' THEN
            UPDATE detctickets SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detcfactures WHERE detcticketid = p_id)
            WHERE detcticketid = p_id;
        -- Read: cbrViewModel.cs createfacture (lines with qtetrans < qte), masterfactViewModel.CreationAvoir.cs
        -- createavoir case 5 (lines with qtetrans <= 0), historiqueproduitView.HistoriqueVentes.cs (return lines
        -- with qtetrans < qte).
        -- Written: detcavoirs.detcbrid (the same two, facturationjournalierViewModel.cs,
        -- importticketViewModel.cs, importfactureViewModel.cs).
        WHEN 'detcbrs' THEN
            UPDATE detcbrs SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detcavoirs WHERE detcbrid = p_id)
            WHERE detcbrid = p_id;
        -- Read: the quote's lines grid (Detailvente.InfoFdevis.cs GetInfofdevis, from detfdevisviews).
        -- Written: detfcs.detfdevisid (fdevisViewModel.cs createcommande).
        WHEN 'detfdeviss' THEN
            UPDATE detfdeviss SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detfcs WHERE detfdevisid = p_id)
            WHERE detfdevisid = p_id;
        -- Read: fcommandeViewModel.cs Transfert "bl" and "facture" (lines with qtetrans < qte, each
        -- with qte - qtetrans), fcommandeblViewModel.cs AfficherDetails (qtelivree = qtetrans,
        -- resteqte = qte - qtetrans), fcommandewindowview.xaml.cs (qte = qtetrans is not deleted).
        -- Written: detfbls.detfcid (fcommandeViewModel.cs Transfert "bl", fcommandeblViewModel.cs
        -- Transferer), detffactures.detfcid (fcommandeViewModel.cs Transfert "facture").
        WHEN 'detfcs' THEN
            UPDATE detfcs SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detfbls WHERE detfcid = p_id)
                                       + (SELECT COALESCE(sum(qte), 0) FROM detffactures WHERE detfcid = p_id)
            WHERE detfcid = p_id;
        -- Read: fblfacturewindow.xaml.cs Transferer (qtereste <= qte - qtetrans, DetFbl.cs
        -- GetProduitInfo qtereste = qte - qtetrans), detailffactureViewModel.DeleteDetail.cs and
        -- fblwindowView.xaml.cs ("bl facturé": qte = qtetrans is not deleted), mvtsachatViewModel.cs
        -- (qte > qtetrans), reassorttcView.xaml.cs (qte - qtetrans of the lines with qtetrans < qte),
        -- historiqueproduitView.Achats.cs (lines with qtetrans < qte).
        -- Written: detffactures.detfblid (fblfacturewindow.xaml.cs, ffacturationblViewModel.cs,
        -- fblViewModel.cs Transfert "facture", importachatViewModel.cs).
        WHEN 'detfbls' THEN
            UPDATE detfbls SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detffactures WHERE detfblid = p_id)
            WHERE detfblid = p_id;
        -- Read: fbrViewModel.cs Transfert "avoir" (lines with qtetrans < qte), fbrwindowView.xaml.cs
        -- (qte = qtetrans is not deleted), historiqueproduitView.Achats.cs (lines with qtetrans < qte).
        -- Written: detfavoirs.detfbrid (fbrViewModel.cs Transfert "avoir", importachatViewModel.cs).
        WHEN 'detfbrs' THEN
            UPDATE detfbrs SET qtetrans = (SELECT COALESCE(sum(qte), 0) FROM detfavoirs WHERE detfbrid = p_id)
            WHERE detfbrid = p_id;
    END CASE;
END $$;

-- The line trigger: TG_ARGV[0] is the line's link column, named as the key of the source line it
-- names, TG_ARGV[1] the source table and TG_ARGV[2], when given, the source column kept ('qteretour',
-- 'qteplanning', 'qteprod'; qtetrans without it). A line added or removed recomputes the line it
-- names; a line changed recomputes the line it named and, when its link changed, the one it names now.
CREATE FUNCTION galvalia_transfer_lines_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    old_id bigint;
    new_id bigint;
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        old_id := (to_jsonb(OLD) ->> TG_ARGV[0])::bigint;
        PERFORM galvalia_line_transferred(TG_ARGV[1], old_id, COALESCE(TG_ARGV[2], 'qtetrans'));
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        new_id := (to_jsonb(NEW) ->> TG_ARGV[0])::bigint;
        IF TG_OP = 'INSERT' OR new_id IS DISTINCT FROM old_id THEN
            PERFORM galvalia_line_transferred(TG_ARGV[1], new_id, COALESCE(TG_ARGV[2], 'qtetrans'));
        END IF;
    END IF;
    RETURN NULL;
END $$;

-- One pair of triggers per link: insert and delete always, update only when the link or qte changed
-- (so the program's own updates of prices, taxes or ordre, and this file's updates of qtetrans and
-- qteretour, recompute nothing).
CREATE TRIGGER detccs_detcdevisid_trans AFTER INSERT OR DELETE ON detccs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');
CREATE TRIGGER detccs_detcdevisid_trans_update AFTER UPDATE ON detccs
    FOR EACH ROW WHEN ((OLD.detcdevisid, OLD.qte) IS DISTINCT FROM (NEW.detcdevisid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');

CREATE TRIGGER detcbls_detcdevisid_trans AFTER INSERT OR DELETE ON detcbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');
CREATE TRIGGER detcbls_detcdevisid_trans_update AFTER UPDATE ON detcbls
    FOR EACH ROW WHEN ((OLD.detcdevisid, OLD.qte) IS DISTINCT FROM (NEW.detcdevisid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');

CREATE TRIGGER detcbls_detccid_trans AFTER INSERT OR DELETE ON detcbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs');
CREATE TRIGGER detcbls_detccid_trans_update AFTER UPDATE ON detcbls
    FOR EACH ROW WHEN ((OLD.detccid, OLD.qte) IS DISTINCT FROM (NEW.detccid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs');

CREATE TRIGGER detcfactures_detcdevisid_trans AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');
CREATE TRIGGER detcfactures_detcdevisid_trans_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.detcdevisid, OLD.qte) IS DISTINCT FROM (NEW.detcdevisid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcdevisid', 'detcdeviss');

CREATE TRIGGER detcfactures_detccid_trans AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs');
CREATE TRIGGER detcfactures_detccid_trans_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.detccid, OLD.qte) IS DISTINCT FROM (NEW.detccid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs');

CREATE TRIGGER detcfactures_detcblid_trans AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcblid', 'detcbls');
CREATE TRIGGER detcfactures_detcblid_trans_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.detcblid, OLD.qte) IS DISTINCT FROM (NEW.detcblid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcblid', 'detcbls');

CREATE TRIGGER detcfactures_detcticketid_trans AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcticketid', 'detctickets');
CREATE TRIGGER detcfactures_detcticketid_trans_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.detcticketid, OLD.qte) IS DISTINCT FROM (NEW.detcticketid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcticketid', 'detctickets');

CREATE TRIGGER detcavoirs_detcbrid_trans AFTER INSERT OR DELETE ON detcavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcbrid', 'detcbrs');
CREATE TRIGGER detcavoirs_detcbrid_trans_update AFTER UPDATE ON detcavoirs
    FOR EACH ROW WHEN ((OLD.detcbrid, OLD.qte) IS DISTINCT FROM (NEW.detcbrid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcbrid', 'detcbrs');

CREATE TRIGGER detfcs_detfdevisid_trans AFTER INSERT OR DELETE ON detfcs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfdevisid', 'detfdeviss');
CREATE TRIGGER detfcs_detfdevisid_trans_update AFTER UPDATE ON detfcs
    FOR EACH ROW WHEN ((OLD.detfdevisid, OLD.qte) IS DISTINCT FROM (NEW.detfdevisid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfdevisid', 'detfdeviss');

CREATE TRIGGER detfbls_detfcid_trans AFTER INSERT OR DELETE ON detfbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfcid', 'detfcs');
CREATE TRIGGER detfbls_detfcid_trans_update AFTER UPDATE ON detfbls
    FOR EACH ROW WHEN ((OLD.detfcid, OLD.qte) IS DISTINCT FROM (NEW.detfcid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfcid', 'detfcs');

CREATE TRIGGER detffactures_detfcid_trans AFTER INSERT OR DELETE ON detffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfcid', 'detfcs');
CREATE TRIGGER detffactures_detfcid_trans_update AFTER UPDATE ON detffactures
    FOR EACH ROW WHEN ((OLD.detfcid, OLD.qte) IS DISTINCT FROM (NEW.detfcid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfcid', 'detfcs');

CREATE TRIGGER detffactures_detfblid_trans AFTER INSERT OR DELETE ON detffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfblid', 'detfbls');
CREATE TRIGGER detffactures_detfblid_trans_update AFTER UPDATE ON detffactures
    FOR EACH ROW WHEN ((OLD.detfblid, OLD.qte) IS DISTINCT FROM (NEW.detfblid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfblid', 'detfbls');

CREATE TRIGGER detfavoirs_detfbrid_trans AFTER INSERT OR DELETE ON detfavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfbrid', 'detfbrs');
CREATE TRIGGER detfavoirs_detfbrid_trans_update AFTER UPDATE ON detfavoirs
    FOR EACH ROW WHEN ((OLD.detfbrid, OLD.qte) IS DISTINCT FROM (NEW.detfbrid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfbrid', 'detfbrs');

-- The return links, into the returned line's qteretour: mvtsventeViewModel.cs and
-- mvtsachatViewModel.cs save write them; the return notes' editors then change or delete their
-- lines (deleting e.g. in detailventeViewModel.Deletedetail.cs, detailffactureViewModel.DeleteDetail.cs, fbrViewModel.cs).
CREATE TRIGGER detcbrs_detcblid_retour AFTER INSERT OR DELETE ON detcbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcblid', 'detcbls', 'qteretour');
CREATE TRIGGER detcbrs_detcblid_retour_update AFTER UPDATE ON detcbrs
    FOR EACH ROW WHEN ((OLD.detcblid, OLD.qte) IS DISTINCT FROM (NEW.detcblid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcblid', 'detcbls', 'qteretour');

CREATE TRIGGER detcbrs_detcfactureid_retour AFTER INSERT OR DELETE ON detcbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detcfactureid', 'detcfactures', 'qteretour');
CREATE TRIGGER detcbrs_detcfactureid_retour_update AFTER UPDATE ON detcbrs
    FOR EACH ROW WHEN ((OLD.detcfactureid, OLD.qte) IS DISTINCT FROM (NEW.detcfactureid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detcfactureid', 'detcfactures', 'qteretour');

CREATE TRIGGER detfbrs_detfblid_retour AFTER INSERT OR DELETE ON detfbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detfblid', 'detfbls', 'qteretour');
CREATE TRIGGER detfbrs_detfblid_retour_update AFTER UPDATE ON detfbrs
    FOR EACH ROW WHEN ((OLD.detfblid, OLD.qte) IS DISTINCT FROM (NEW.detfblid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detfblid', 'detfbls', 'qteretour');

CREATE TRIGGER detfbrs_detffactureid_retour AFTER INSERT OR DELETE ON detfbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detffactureid', 'detffactures', 'qteretour');
CREATE TRIGGER detfbrs_detffactureid_retour_update AFTER UPDATE ON detfbrs
    FOR EACH ROW WHEN ((OLD.detffactureid, OLD.qte) IS DISTINCT FROM (NEW.detffactureid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detffactureid', 'detffactures', 'qteretour');

-- The production links, into the order line's qteplanning and qteprod: a sheet counts once confirmed,
-- so its confirme is watched with its link and quantity.
CREATE TRIGGER detplanningprods_detccid_planning AFTER INSERT OR DELETE ON detplanningprods
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs', 'qteplanning');
CREATE TRIGGER detplanningprods_detccid_planning_update AFTER UPDATE ON detplanningprods
    FOR EACH ROW WHEN ((OLD.detccid, OLD.qte) IS DISTINCT FROM (NEW.detccid, NEW.qte))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs', 'qteplanning');

CREATE TRIGGER fichesuiveuses_detccid_prod AFTER INSERT OR DELETE ON fichesuiveuses
    FOR EACH ROW EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs', 'qteprod');
CREATE TRIGGER fichesuiveuses_detccid_prod_update AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN ((OLD.detccid, OLD.qtereel, OLD.confirme) IS DISTINCT FROM (NEW.detccid, NEW.qtereel, NEW.confirme))
    EXECUTE FUNCTION galvalia_transfer_lines_changed('detccid', 'detccs', 'qteprod');
