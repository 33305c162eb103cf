-- Stock quantities kept up to date by the database. Load after 01-tables.sql to 04-totals.sql.
--
-- The program never writes a stock figure itself: it saves the lines of its documents and their
-- states, and reads the stock back from stocks (per site, product and variant produit2id: the
-- product rows have produit2id null), stock2s (per variant, for the size/colour screens) and
-- stockbybobines (per reel). So:
--   * a change of a line that moves stock, or of a header state its rule depends on, recomputes the
--     qtestock of the stocks row of that site, product and variant from all the movements, as the
--     program's own recalculation does (a site/product/variant that has no row yet gets one once it
--     holds stock, and a variant gets its stock2s row beside it);
--   * a reel received, transferred, taken out or entered creates or moves its stockbybobines row;
--   * a client's entry or exit (entreeclts, sortieclts) moves its product's produitclts row.
--
-- The movements and their direction are the program's own stock rules:
--   Views/recalculstockViewModel.cs getachat and Corriger, Views/verifstockViewModel.Correction.cs Corriger
--   (the theoretical stock of a product at a site: the signed sum of every movement), and the stock
--   journal that Views/verifstockViewModel checks the stored stock against (verifstockViewModel.Consulter.cs
--   Consulter, verifstockViewModel.GetAchat.cs getachat, verifstockViewModel.cs getachat2,
--   verifstockViewModel.CalculDepart.cs calculdepart), whose settings leave some movements out.
-- The stock is the sum of every movement ever saved; getstockbydateid (06-functions.sql) counts the
-- same movements up to a date.

-- ---------------------------------------------------------------------------------------------------
-- Settings, read as the program reads them at login (mydbinit.InitDefaultConfig.cs) from defaultconfigs.
-- ---------------------------------------------------------------------------------------------------

-- mydbinit Getrowconfigvalue (mydbinit.Config.cs): the paramvalue of the first row named paramname.
CREATE FUNCTION galvalia_setting_value(p_name text) RETURNS text
LANGUAGE sql STABLE AS $$
    SELECT paramvalue FROM defaultconfigs WHERE paramname = p_name ORDER BY defaultconfigid LIMIT 1
$$;

-- Getrowconfigvalue(name, 2, false): bool.Parse, and false when missing or not a boolean.
CREATE FUNCTION galvalia_setting_bool(p_name text) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(lower(btrim(galvalia_setting_value(p_name))) = 'true', false)
$$;

-- Getrowconfigvalue(name, 1, 0): int.Parse, and 0 when missing or not a whole number.
CREATE FUNCTION galvalia_setting_int(p_name text) RETURNS integer
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN btrim(v) ~ '^[+-]?[0-9]{1,9}$' THEN btrim(v)::integer ELSE 0 END
    FROM (SELECT galvalia_setting_value(p_name) AS v) s
$$;

-- The options read by paramstringname and paramboolvalue (isproduction, ignoreticket: mydbinit.InitDefaultConfig.cs).
CREATE FUNCTION galvalia_setting_flag(p_name text) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT paramboolvalue FROM defaultconfigs WHERE paramstringname = p_name
                     ORDER BY defaultconfigid LIMIT 1), false)
$$;

-- ---------------------------------------------------------------------------------------------------
-- The stock of one product (and variant: p_produit2id, null for the product itself) at one site.
-- The product's own stock counts every line of the product, whatever its variant, as the program's
-- does (inventaireViewModel.AddproduitStockactuel.cs: "A variant id of 0 or less matches every variant"; Corriger sums
-- without a variant filter); a variant's counts the lines of that variant.
-- Each line below cites the rule it follows; "Corriger" names both recalculations
-- (recalculstockViewModel.cs and verifstockViewModel.Correction.cs), "the journal" verifstockViewModel's.
-- Lines without a variant column (production, costing, transformation) count on the product row.
-- With p_before only the movements dated before it count, each dated as the journal dates it
-- (verifstockViewModel.CalculDepart.cs calculdepart, verifstockViewModel.cs getachat2): by its document's date,
-- an inventory line by its dateaffectaion, a production sheet and its lines by the sheet's date, a
-- costing line by its datesortie, a transformation by its datetransformation.
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION galvalia_stock_quantity(p_siteid integer, p_produitid bigint, p_produit2id bigint,
                                        p_before timestamp DEFAULT NULL) RETURNS numeric
LANGUAGE plpgsql STABLE AS $$
DECLARE
    q numeric := 0;
    -- the journal leaves tickets out with ignoreticket, customer invoices and credit notes with
    -- ignorecfacture (verifstockViewModel.Consulter.cs Consulter, verifstockViewModel.CalculDepart.cs calculdepart)
    v_tickets boolean := NOT galvalia_setting_flag('ignoreticket');
    v_invoices boolean := NOT galvalia_setting_bool('ignorecfacture');
    v_transfermode integer := galvalia_setting_int('modebontransfert');
    v_production boolean := galvalia_setting_flag('isproduction');
    v_costing boolean := galvalia_setting_bool('ischiffrage');
    v_transformation boolean := galvalia_setting_int('modetransformation') > 0;
    v_lots boolean := galvalia_setting_bool('lotprodobligatoire') AND galvalia_setting_bool('mpgroupebynomchimique');
BEGIN
    -- Sales. Corriger: delivery notes out, tickets out and their return lines (retour) back in,
    -- invoices out unless tied to a delivery-note line (detcblid: "already counted through the
    -- linked delivery note line") or a ticket line (detcticketid, as the journal), customer returns
    -- in, credit notes in unless tied to a return line (detcbrid).
    q := q - COALESCE((SELECT sum(qte) FROM detcbls WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR cblid IN (SELECT cblid FROM cbls WHERE cbldate < p_before))), 0);
    IF v_tickets THEN
        q := q + COALESCE((SELECT sum(CASE WHEN retour THEN qte ELSE -qte END) FROM detctickets
                           WHERE produitid = p_produitid AND siteid = p_siteid
                           AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                           AND (p_before IS NULL OR cticketid IN (SELECT cticketid FROM ctickets WHERE cticketdate < p_before))), 0);
    END IF;
    q := q + COALESCE((SELECT sum(qte) FROM detcbrs WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR cbrid IN (SELECT cbrid FROM cbrs WHERE cbrdate < p_before))), 0);
    IF v_invoices THEN
        q := q - COALESCE((SELECT sum(qte) FROM detcfactures WHERE produitid = p_produitid AND siteid = p_siteid
                           AND detcblid IS NULL AND detcticketid IS NULL AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                           AND (p_before IS NULL OR cfactureid IN (SELECT cfactureid FROM cfactures WHERE cfacturedate < p_before))), 0);
        q := q + COALESCE((SELECT sum(qte) FROM detcavoirs WHERE produitid = p_produitid AND siteid = p_siteid
                           AND detcbrid IS NULL AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                           AND (p_before IS NULL OR cavoirid IN (SELECT cavoirid FROM cavoirs WHERE cavoirdate < p_before))), 0);
    END IF;

    -- Purchases. Corriger and getachat: delivery notes in, invoices in unless tied to a
    -- delivery-note line (detfblid), supplier returns out, credit notes out unless tied to a return
    -- line (detfbrid).
    q := q + COALESCE((SELECT sum(qte) FROM detfbls WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR fblid IN (SELECT fblid FROM fbls WHERE fbldate < p_before))), 0);
    q := q + COALESCE((SELECT sum(qte) FROM detffactures WHERE produitid = p_produitid AND siteid = p_siteid
                       AND detfblid IS NULL AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR ffactureid IN (SELECT ffactureid FROM ffactures WHERE ffacturedate < p_before))), 0);
    q := q - COALESCE((SELECT sum(qte) FROM detfbrs WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR fbrid IN (SELECT fbrid FROM fbrs WHERE fbrdate < p_before))), 0);
    q := q - COALESCE((SELECT sum(qte) FROM detfavoirs WHERE produitid = p_produitid AND siteid = p_siteid
                       AND detfbrid IS NULL AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR favoirid IN (SELECT favoirid FROM favoirs WHERE favoirdate < p_before))), 0);

    -- Stock notes. Corriger and getachat: exit notes out, entry notes in.
    q := q - COALESCE((SELECT sum(qte) FROM detbonsorties WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR bonsortieid IN (SELECT bonsortieid FROM bonsorties WHERE bonsortiedate < p_before))), 0);
    q := q + COALESCE((SELECT sum(qte) FROM detbonentrees WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR bonentreeid IN (SELECT bonentreeid FROM bonentrees WHERE bonentreedate < p_before))), 0);

    -- Transfers. Corriger and getachat: out of the sending site (siteid), into the receiving site
    -- (siterecepteurid). With modebontransfert above 0 (transfers validated in steps) the journal
    -- counts a line out once sent (etatbontransfertid above 1) and in once received (state 3)
    -- (verifstockViewModel.GetAchat.cs getachat, verifstockViewModel.cs getachat2); the program moves the
    -- lines' state with their header's (bontransfertViewModel.cs pointerall).
    q := q - COALESCE((SELECT sum(qte) FROM detbontransferts WHERE produitid = p_produitid AND siteid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (v_transfermode <= 0 OR etatbontransfertid > 1)
                       AND (p_before IS NULL OR bontransfertid IN (SELECT bontransfertid FROM bontransferts WHERE bontransfertdate < p_before))), 0);
    q := q + COALESCE((SELECT sum(qte) FROM detbontransferts WHERE produitid = p_produitid AND siterecepteurid = p_siteid
                       AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (v_transfermode <= 0 OR etatbontransfertid = 3)
                       AND (p_before IS NULL OR bontransfertid IN (SELECT bontransfertid FROM bontransferts WHERE bontransfertdate < p_before))), 0);

    -- Inventories. verifstockViewModel.Correction.cs Corriger: the gap (ecart) of each validated count line
    -- is a movement; validation writes it (inventaireViewModel.AjouterConfirmerImport.cs Confirmer: "update detinventaires
    -- set validee=true, ecart=stockreel-stockactuelle").
    q := q + COALESCE((SELECT sum(ecart) FROM detinventaires WHERE produitid = p_produitid AND siteid = p_siteid
                       AND validee AND (p_produit2id IS NULL OR produit2id = p_produit2id)
                       AND (p_before IS NULL OR dateaffectaion < p_before)), 0);

    IF p_produit2id IS NULL THEN
        -- Production, with the production option on, from confirmed sheets only (Corriger, the
        -- journal: x.fichesuiveuse.confirme): output in, divided by qteunitaire (1 when not above
        -- 0); raw material (qtereel) and packaging out; raw material from the sheet's lot rows
        -- instead with lotprodobligatoire and mpgroupebynomchimique (verifstockViewModel.GetAchat.cs).
        IF v_production THEN
            q := q + COALESCE((SELECT sum(round(qtereel / CASE WHEN qteunitaire > 0 THEN qteunitaire ELSE 1 END, 6))
                               FROM fichesuiveuses WHERE produitid = p_produitid AND siteid = p_siteid AND confirme
                               AND (p_before IS NULL OR fichesuiveusedate < p_before)), 0);
            IF v_lots THEN
                q := q - COALESCE((SELECT sum(d.qte) FROM detlotfichesuiveuses d
                                   JOIN fichesuiveuses h ON h.fichesuiveuseid = d.fichesuiveuseid
                                   WHERE d.produitid = p_produitid AND d.siteid = p_siteid AND h.confirme
                                   AND (p_before IS NULL OR h.fichesuiveusedate < p_before)), 0);
            ELSE
                q := q - COALESCE((SELECT sum(d.qtereel) FROM fichesuiveusedets d
                                   JOIN fichesuiveuses h ON h.fichesuiveuseid = d.fichesuiveuseid
                                   WHERE d.produitid = p_produitid AND d.siteid = p_siteid AND h.confirme
                                   AND (p_before IS NULL OR h.fichesuiveusedate < p_before)), 0);
            END IF;
            q := q - COALESCE((SELECT sum(d.qte) FROM emballages d
                               JOIN fichesuiveuses h ON h.fichesuiveuseid = d.fichesuiveuseid
                               WHERE d.produitid = p_produitid AND d.siteid = p_siteid AND h.confirme
                               AND (p_before IS NULL OR h.fichesuiveusedate < p_before)), 0);
        END IF;

        -- Costing, with ischiffrage: a component (produitcmpid) produced (qteprod above 0) leaves
        -- the stock unless its sheet is being drafted or cancelled (states 1 and 6: the journal adds
        -- the quantity back, verifstockViewModel.CalculDepart.cs and verifstockViewModel.Consulter.cs).
        IF v_costing THEN
            q := q - COALESCE((SELECT sum(d.qteprod) FROM detficheprodchiffrages d
                               JOIN ficheprodchiffrages h ON h.ficheprodchiffrageid = d.ficheprodchiffrageid
                               WHERE d.produitcmpid = p_produitid AND d.siteid = p_siteid AND d.qteprod > 0
                               AND h.etatficheprodid NOT IN (1, 6)
                               AND (p_before IS NULL OR d.datesortie < p_before)), 0);
        END IF;

        -- Transformations, with modetransformation above 0 (the journal): the source product out,
        -- the target product in.
        IF v_transformation THEN
            q := q - COALESCE((SELECT sum(qtesource) FROM bontransformations WHERE produitsourceid = p_produitid
                               AND siteid = p_siteid AND qtesource > 0
                               AND (p_before IS NULL OR datetransformation < p_before)), 0);
            q := q + COALESCE((SELECT sum(qtecible) FROM bontransformations WHERE produitcibleid = p_produitid
                               AND siteid = p_siteid AND qtecible > 0
                               AND (p_before IS NULL OR datetransformation < p_before)), 0);
        END IF;
    END IF;
    RETURN q;
END $$;

-- Writes the stock of a site, product and variant into its stocks row, and for a variant into its
-- stock2s row too (stockid: the variant's stocks row), creating the rows that are missing; a
-- variant's refresh refreshes its product's row too. The program reads a product's stock from the stocks row of its site with produit2id null (stocksviews,
-- vstockgeneralcts, the line editors), a variant's from stocks by produit2id (vproduit2stocks,
-- stock.GetstockctInfo, produit2.GetProduit2stk) or from stock2s (stockstcviews, inventaireViewModel.AjouterConfirmerImport.cs,
-- verifstockViewModel.Consulter.cs, the dispatching and transfer screens).
CREATE FUNCTION galvalia_stock_refresh(p_siteid integer, p_produitid bigint, p_produit2id bigint) RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    q numeric;
    v_stockid bigint;
BEGIN
    IF p_siteid IS NULL OR p_produitid IS NULL THEN
        RETURN;
    END IF;
    IF p_produit2id IS NOT NULL THEN
        -- the product's own row counts the variant's lines too
        PERFORM galvalia_stock_refresh(p_siteid, p_produitid, NULL);
    END IF;
    q := galvalia_stock_quantity(p_siteid, p_produitid, p_produit2id);
    SELECT stockid INTO v_stockid FROM stocks
    WHERE siteid = p_siteid AND produitid = p_produitid AND produit2id IS NOT DISTINCT FROM p_produit2id
    ORDER BY stockid LIMIT 1;
    IF v_stockid IS NULL THEN
        IF q = 0 THEN
            RETURN;
        END IF;
        INSERT INTO stocks (produitid, produit2id, siteid, qtestock, qtestock2, datedepart, qtedepart, qteentree,
                            qtesortie, entreeencour, sorieencour, stockvirtuel, stockreserve, valeurachatht,
                            valeurachatttc, valeurventeht, valeurventettc, valeurstockht, valeurstockttc, pamp,
                            stockvirtuelcalcule, qtestockcalcule, entreeencourcalcule, sorieencourcalcule)
        VALUES (p_produitid, p_produit2id, p_siteid, q, 0, localtimestamp, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0,
                0, 0, 0, 0)
        RETURNING stockid INTO v_stockid;
    ELSE
        UPDATE stocks SET qtestock = q WHERE stockid = v_stockid AND qtestock <> q;
    END IF;
    IF p_produit2id IS NOT NULL THEN
        UPDATE stock2s SET qtestock = q
        WHERE siteid = p_siteid AND produitid = p_produitid AND produit2id = p_produit2id;
        IF NOT FOUND THEN
            INSERT INTO stock2s (stockid, produitid, produit2id, siteid, qtestock, datedepart, qtedepart, qteentree,
                                 qtesortie, entreeencour, sorieencour, stockvirtuel, stockreserve,
                                 stockvirtuelcalcule, qtestockcalcule, entreeencourcalcule, sorieencourcalcule)
            VALUES (v_stockid, p_produitid, p_produit2id, p_siteid, q, localtimestamp, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0);
        END IF;
    END IF;
END $$;

-- The line trigger: refresh the stock the old line counted in and the stock the new line counts in.
-- Its arguments name the line's product column (TG_ARGV[0]), its variant column (TG_ARGV[1], '' when
-- the table has none) and its site columns (TG_ARGV[2] and on: a transfer line counts at both).
CREATE FUNCTION galvalia_stock_lines_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    o jsonb;
    n jsonb;
    i integer;
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        o := to_jsonb(OLD);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        n := to_jsonb(NEW);
    END IF;
    FOR i IN 2 .. TG_NARGS - 1 LOOP
        IF o IS NOT NULL THEN
            PERFORM galvalia_stock_refresh((o ->> TG_ARGV[i])::integer, (o ->> TG_ARGV[0])::bigint,
                                           (o ->> NULLIF(TG_ARGV[1], ''))::bigint);
        END IF;
        IF n IS NOT NULL AND (o IS NULL OR (n ->> TG_ARGV[i], n ->> TG_ARGV[0], n ->> NULLIF(TG_ARGV[1], ''))
                                           IS DISTINCT FROM (o ->> TG_ARGV[i], o ->> TG_ARGV[0], o ->> NULLIF(TG_ARGV[1], ''))) THEN
            PERFORM galvalia_stock_refresh((n ->> TG_ARGV[i])::integer, (n ->> TG_ARGV[0])::bigint,
                                           (n ->> NULLIF(TG_ARGV[1], ''))::bigint);
        END IF;
    END LOOP;
    RETURN NULL;
END $$;

-- The header trigger, for the lines whose rule reads their header's state (a production sheet's
-- confirme, a costing sheet's etatficheprodid): refresh the stock of every line of the header. Its
-- arguments name the line table (TG_ARGV[0]), the header key it shares with its lines (TG_ARGV[1]),
-- and the lines' product and site columns (TG_ARGV[2], TG_ARGV[3]).
CREATE FUNCTION galvalia_stock_header_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    k record;
BEGIN
    FOR k IN EXECUTE format('SELECT DISTINCT %I AS siteid, %I AS produitid FROM %I WHERE %I = $1',
                            TG_ARGV[3], TG_ARGV[2], TG_ARGV[0], TG_ARGV[1])
             USING (to_jsonb(NEW) ->> TG_ARGV[1])::bigint LOOP
        PERFORM galvalia_stock_refresh(k.siteid, k.produitid, NULL);
    END LOOP;
    RETURN NULL;
END $$;

-- A line update refreshes the stock only when a column its rule reads changed, so saving e.g. a
-- price, ordre or qteenvoi leaves the stock as it is.
CREATE TRIGGER detcbls_stock AFTER INSERT OR DELETE ON detcbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detcbls_stock_update AFTER UPDATE ON detcbls
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detctickets_stock AFTER INSERT OR DELETE ON detctickets
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detctickets_stock_update AFTER UPDATE ON detctickets
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte, OLD.retour)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte, NEW.retour))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detcfactures_stock AFTER INSERT OR DELETE ON detcfactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detcfactures_stock_update AFTER UPDATE ON detcfactures
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte, OLD.detcblid, OLD.detcticketid)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte, NEW.detcblid, NEW.detcticketid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detcbrs_stock AFTER INSERT OR DELETE ON detcbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detcbrs_stock_update AFTER UPDATE ON detcbrs
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detcavoirs_stock AFTER INSERT OR DELETE ON detcavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detcavoirs_stock_update AFTER UPDATE ON detcavoirs
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte, OLD.detcbrid)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte, NEW.detcbrid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detfbls_stock AFTER INSERT OR DELETE ON detfbls
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detfbls_stock_update AFTER UPDATE ON detfbls
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detffactures_stock AFTER INSERT OR DELETE ON detffactures
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detffactures_stock_update AFTER UPDATE ON detffactures
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte, OLD.detfblid)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte, NEW.detfblid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detfbrs_stock AFTER INSERT OR DELETE ON detfbrs
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detfbrs_stock_update AFTER UPDATE ON detfbrs
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detfavoirs_stock AFTER INSERT OR DELETE ON detfavoirs
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detfavoirs_stock_update AFTER UPDATE ON detfavoirs
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte, OLD.detfbrid)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte, NEW.detfbrid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detbonsorties_stock AFTER INSERT OR DELETE ON detbonsorties
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detbonsorties_stock_update AFTER UPDATE ON detbonsorties
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detbonentrees_stock AFTER INSERT OR DELETE ON detbonentrees
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detbonentrees_stock_update AFTER UPDATE ON detbonentrees
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.qte)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.qte))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER detbontransferts_stock AFTER INSERT OR DELETE ON detbontransferts
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid', 'siterecepteurid');
CREATE TRIGGER detbontransferts_stock_update AFTER UPDATE ON detbontransferts
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.siterecepteurid, OLD.qte, OLD.etatbontransfertid)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.siterecepteurid, NEW.qte, NEW.etatbontransfertid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid', 'siterecepteurid');

CREATE TRIGGER detinventaires_stock AFTER INSERT OR DELETE ON detinventaires
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');
CREATE TRIGGER detinventaires_stock_update AFTER UPDATE ON detinventaires
    FOR EACH ROW WHEN ((OLD.produitid, OLD.produit2id, OLD.siteid, OLD.ecart, OLD.validee)
                       IS DISTINCT FROM (NEW.produitid, NEW.produit2id, NEW.siteid, NEW.ecart, NEW.validee))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', 'produit2id', 'siteid');

CREATE TRIGGER fichesuiveuses_stock AFTER INSERT OR DELETE ON fichesuiveuses
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');
CREATE TRIGGER fichesuiveuses_stock_update AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN ((OLD.produitid, OLD.siteid, OLD.qtereel, OLD.qteunitaire, OLD.confirme)
                       IS DISTINCT FROM (NEW.produitid, NEW.siteid, NEW.qtereel, NEW.qteunitaire, NEW.confirme))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');
CREATE TRIGGER fichesuiveuses_stock_dets AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN (OLD.confirme IS DISTINCT FROM NEW.confirme)
    EXECUTE FUNCTION galvalia_stock_header_changed('fichesuiveusedets', 'fichesuiveuseid', 'produitid', 'siteid');
CREATE TRIGGER fichesuiveuses_stock_lots AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN (OLD.confirme IS DISTINCT FROM NEW.confirme)
    EXECUTE FUNCTION galvalia_stock_header_changed('detlotfichesuiveuses', 'fichesuiveuseid', 'produitid', 'siteid');
CREATE TRIGGER fichesuiveuses_stock_emballages AFTER UPDATE ON fichesuiveuses
    FOR EACH ROW WHEN (OLD.confirme IS DISTINCT FROM NEW.confirme)
    EXECUTE FUNCTION galvalia_stock_header_changed('emballages', 'fichesuiveuseid', 'produitid', 'siteid');

CREATE TRIGGER fichesuiveusedets_stock AFTER INSERT OR DELETE ON fichesuiveusedets
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');
CREATE TRIGGER fichesuiveusedets_stock_update AFTER UPDATE ON fichesuiveusedets
    FOR EACH ROW WHEN ((OLD.produitid, OLD.siteid, OLD.qtereel, OLD.fichesuiveuseid)
                       IS DISTINCT FROM (NEW.produitid, NEW.siteid, NEW.qtereel, NEW.fichesuiveuseid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');

CREATE TRIGGER detlotfichesuiveuses_stock AFTER INSERT OR DELETE ON detlotfichesuiveuses
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');
CREATE TRIGGER detlotfichesuiveuses_stock_update AFTER UPDATE ON detlotfichesuiveuses
    FOR EACH ROW WHEN ((OLD.produitid, OLD.siteid, OLD.qte, OLD.fichesuiveuseid)
                       IS DISTINCT FROM (NEW.produitid, NEW.siteid, NEW.qte, NEW.fichesuiveuseid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');

CREATE TRIGGER emballages_stock AFTER INSERT OR DELETE ON emballages
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');
CREATE TRIGGER emballages_stock_update AFTER UPDATE ON emballages
    FOR EACH ROW WHEN ((OLD.produitid, OLD.siteid, OLD.qte, OLD.fichesuiveuseid)
                       IS DISTINCT FROM (NEW.produitid, NEW.siteid, NEW.qte, NEW.fichesuiveuseid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitid', '', 'siteid');

CREATE TRIGGER detficheprodchiffrages_stock AFTER INSERT OR DELETE ON detficheprodchiffrages
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitcmpid', '', 'siteid');
CREATE TRIGGER detficheprodchiffrages_stock_update AFTER UPDATE ON detficheprodchiffrages
    FOR EACH ROW WHEN ((OLD.produitcmpid, OLD.siteid, OLD.qteprod, OLD.ficheprodchiffrageid)
                       IS DISTINCT FROM (NEW.produitcmpid, NEW.siteid, NEW.qteprod, NEW.ficheprodchiffrageid))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitcmpid', '', 'siteid');
CREATE TRIGGER ficheprodchiffrages_stock AFTER UPDATE ON ficheprodchiffrages
    FOR EACH ROW WHEN (OLD.etatficheprodid IS DISTINCT FROM NEW.etatficheprodid)
    EXECUTE FUNCTION galvalia_stock_header_changed('detficheprodchiffrages', 'ficheprodchiffrageid', 'produitcmpid', 'siteid');

CREATE TRIGGER bontransformations_stock_source AFTER INSERT OR DELETE ON bontransformations
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitsourceid', '', 'siteid');
CREATE TRIGGER bontransformations_stock_source_update AFTER UPDATE ON bontransformations
    FOR EACH ROW WHEN ((OLD.produitsourceid, OLD.siteid, OLD.qtesource)
                       IS DISTINCT FROM (NEW.produitsourceid, NEW.siteid, NEW.qtesource))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitsourceid', '', 'siteid');
CREATE TRIGGER bontransformations_stock_target AFTER INSERT OR DELETE ON bontransformations
    FOR EACH ROW EXECUTE FUNCTION galvalia_stock_lines_changed('produitcibleid', '', 'siteid');
CREATE TRIGGER bontransformations_stock_target_update AFTER UPDATE ON bontransformations
    FOR EACH ROW WHEN ((OLD.produitcibleid, OLD.siteid, OLD.qtecible)
                       IS DISTINCT FROM (NEW.produitcibleid, NEW.siteid, NEW.qtecible))
    EXECUTE FUNCTION galvalia_stock_lines_changed('produitcibleid', '', 'siteid');

-- ---------------------------------------------------------------------------------------------------
-- Reels (stockbybobines, with mydbinit.isstockbybobine). One row per reel and site: qtestock what
-- is left of it, qteentree what came in, qtesortie what went out (a reel whose qtesortie is above 0
-- is "used": fblbobineview.xaml.cs btdelete_Click, transfertbobineview.xaml.cs btdelete_Click).
-- A reel is found by its site, product, lot and arrival (arrivageid): the exit and transfer
-- screens take the first row of the site, product and lot with qtestock >= 1 and record its
-- arrivageid in stockorigineid (sortieprodbobineview.xaml.cs and transfertbobineview.xaml.cs
-- btadd_Click).
-- ---------------------------------------------------------------------------------------------------

-- A reel comes in: its row, with what the receipt, entry or transfer line records of it.
CREATE FUNCTION galvalia_reel_add(p_arrivageid bigint, p_arrivagenumero text, p_datereception timestamp,
                                  p_produitid bigint, p_siteid integer, p_qte numeric, p_poids numeric,
                                  p_grammagegr numeric, p_largeurmm numeric, p_longueurm numeric, p_lot text,
                                  p_dlc timestamp, p_fabriquantid integer, p_emplacementid integer,
                                  p_typematiereid integer, p_modereceptionid integer, p_detfblid bigint,
                                  p_detbontransfertid bigint) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO stockbybobines (arrivageid, arrivagenumero, datereception, produitid, siteid, qtestock, poidstotal,
                                poids, qtenet, qtereserve, qteentree, qtesortie, grammagegr, largeurmm, longueurm,
                                lot, dlc, perime, fabriquantid, emplacementid, typematiereid, modereceptionid,
                                detfblid, detbontransfertid)
    VALUES (p_arrivageid, p_arrivagenumero, p_datereception, p_produitid, p_siteid, p_qte, p_poids,
            p_poids, 0, 0, p_qte, 0, p_grammagegr, p_largeurmm, p_longueurm,
            COALESCE(p_lot, ''), p_dlc, false, p_fabriquantid, p_emplacementid, p_typematiereid, p_modereceptionid,
            p_detfblid, p_detbontransfertid)
$$;

-- p_qte of a reel goes out (a negative p_qte comes back): from the first row of that site, product,
-- lot and arrival that holds it. Returns the row.
CREATE FUNCTION galvalia_reel_take(p_siteid integer, p_produitid bigint, p_lot text, p_arrivageid bigint,
                                   p_qte numeric) RETURNS stockbybobines
LANGUAGE sql AS $$
    UPDATE stockbybobines SET qtestock = qtestock - p_qte, qtesortie = qtesortie + p_qte
    WHERE stockbybobineid = (SELECT stockbybobineid FROM stockbybobines
                             WHERE siteid = p_siteid AND produitid = p_produitid AND lot = p_lot
                             AND arrivageid = p_arrivageid
                             AND (CASE WHEN p_qte >= 0 THEN qtestock >= p_qte ELSE qtesortie >= -p_qte END)
                             ORDER BY stockbybobineid LIMIT 1)
    RETURNING *
$$;

-- Receipt: a supplier delivery-note line of a reel (modereceptionid 1, fblbobineview.xaml.cs
-- btadd_Click; the reel receipts list shows fbls of modereceptionid 1, fblbobineCollectionViewModel.cs)
-- creates the reel's row at the line's site, the receipt being its arrival; the reel synthesis reads
-- these rows by modereceptionid 1 and datereception (synthesebobineview.xaml.cs). Deleting the line
-- is left to the screen, which removes the row first unless the reel is used
-- (fblbobineview.xaml.cs:327).
CREATE FUNCTION galvalia_reel_received() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    PERFORM galvalia_reel_add(h.fblid, h.fblnumero::text, h.fbldate, NEW.produitid, NEW.siteid, NEW.qte, NEW.poids,
                              NEW.grammagegr, NEW.largeurmm, NEW.longueurm, NEW.lot, NEW.dlc, NEW.fabriquantid,
                              NEW.emplacementid, NEW.typematiereid, NEW.modereceptionid, NEW.detfblid, NULL)
    FROM fbls h WHERE h.fblid = NEW.fblid;
    RETURN NULL;
END $$;

-- Entry: a reel entered on its own (entreeprodbobineview.xaml.cs btadd_Click, modereceptionid 5) is its
-- own arrival; removing the entry removes the reel, and moving it (editrowdet: emplacementid) moves
-- the row.
CREATE FUNCTION galvalia_reel_entered() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP = 'INSERT' THEN
        PERFORM galvalia_reel_add(NEW.entreeprodid, NULL, NEW.date, NEW.produitid, NEW.siteid, NEW.qte, NEW.poids,
                                  NEW.grammagegr, NEW.largeurmm, NEW.longueurm, NEW.lot, NULL, NEW.fabriquantid,
                                  NEW.emplacementid, NEW.typematiereid, NEW.modereceptionid, NULL, NULL);
    ELSIF TG_OP = 'UPDATE' THEN
        UPDATE stockbybobines SET emplacementid = NEW.emplacementid
        WHERE arrivageid = OLD.entreeprodid AND modereceptionid = OLD.modereceptionid AND siteid = OLD.siteid
        AND detfblid IS NULL AND detbontransfertid IS NULL;
    ELSE
        DELETE FROM stockbybobines
        WHERE arrivageid = OLD.entreeprodid AND modereceptionid = OLD.modereceptionid AND siteid = OLD.siteid
        AND detfblid IS NULL AND detbontransfertid IS NULL;
    END IF;
    RETURN NULL;
END $$;

-- Exit: a reel taken out (sortieprodbobineview.xaml.cs btadd_Click: stockorigineid its arrival) goes
-- out of its row; deleting the exit brings it back.
CREATE FUNCTION galvalia_reel_taken() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_reel_take(OLD.siteid, OLD.produitid, OLD.lot, OLD.stockorigineid, -OLD.qte);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_reel_take(NEW.siteid, NEW.produitid, NEW.lot, NEW.stockorigineid, NEW.qte);
    END IF;
    RETURN NULL;
END $$;

-- Transfer: a reel transfer line (transfertbobineview.xaml.cs btadd_Click: stockorigineid its
-- arrival, the only transfer lines that set it) takes the reel out of its row at the sending site
-- and creates its row at the receiving site, tied to the line (detbontransfertid), with the line's
-- location and the reel's arrival. Deleting the line brings the reel back to the sending site; the
-- screen removes the receiving row itself first unless it is used (transfertbobineview.xaml.cs:255).
CREATE FUNCTION galvalia_reel_transferred() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    r stockbybobines;
BEGIN
    IF TG_OP = 'DELETE' THEN
        IF OLD.stockorigineid = 0 THEN
            RETURN NULL;
        END IF;
        PERFORM galvalia_reel_take(OLD.siteid, OLD.produitid, OLD.lot, OLD.stockorigineid, -OLD.qte);
        RETURN NULL;
    END IF;
    IF NEW.stockorigineid = 0 THEN
        RETURN NULL;
    END IF;
    r := galvalia_reel_take(NEW.siteid, NEW.produitid, NEW.lot, NEW.stockorigineid, NEW.qte);
    PERFORM galvalia_reel_add(NEW.stockorigineid, r.arrivagenumero, COALESCE(r.datereception, NEW.date), NEW.produitid,
                              NEW.siterecepteurid, NEW.qte, NEW.poids, NEW.grammagegr, NEW.largeurmm, NEW.longueurm,
                              NEW.lot, NEW.dlc, NEW.fabriquantid, NEW.emplacementid, NEW.typematiereid,
                              NEW.modereceptionid, NULL, NEW.detbontransfertid);
    RETURN NULL;
END $$;

CREATE TRIGGER detfbls_reel AFTER INSERT ON detfbls
    FOR EACH ROW WHEN (NEW.modereceptionid = 1) EXECUTE FUNCTION galvalia_reel_received();

CREATE TRIGGER entreeprods_reel AFTER INSERT OR DELETE ON entreeprods
    FOR EACH ROW EXECUTE FUNCTION galvalia_reel_entered();
CREATE TRIGGER entreeprods_reel_update AFTER UPDATE ON entreeprods
    FOR EACH ROW WHEN (OLD.emplacementid IS DISTINCT FROM NEW.emplacementid) EXECUTE FUNCTION galvalia_reel_entered();

CREATE TRIGGER sortieprods_reel AFTER INSERT OR DELETE ON sortieprods
    FOR EACH ROW EXECUTE FUNCTION galvalia_reel_taken();
CREATE TRIGGER sortieprods_reel_update AFTER UPDATE ON sortieprods
    FOR EACH ROW WHEN ((OLD.produitid, OLD.siteid, OLD.qte, OLD.lot, OLD.stockorigineid)
                       IS DISTINCT FROM (NEW.produitid, NEW.siteid, NEW.qte, NEW.lot, NEW.stockorigineid))
    EXECUTE FUNCTION galvalia_reel_taken();

CREATE TRIGGER detbontransferts_reel AFTER INSERT OR DELETE ON detbontransferts
    FOR EACH ROW EXECUTE FUNCTION galvalia_reel_transferred();

-- ---------------------------------------------------------------------------------------------------
-- Client stock (Stock -> Stock/Client, stockcltViewModel): each product a client keeps with us
-- (produitclts) shows what came in (entree: the entries of entreecltViewModel), what went out
-- (sortie: the exits of sortiecltViewModel) and what is left (qtestock, entree - sortie). The
-- screens write only the entries and exits (add, change of qte, delete).
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION galvalia_clientstock_refresh(p_produitcltid bigint) RETURNS void
LANGUAGE sql AS $$
    UPDATE produitclts p SET entree = s.entree, sortie = s.sortie, qtestock = s.entree - s.sortie
    FROM (SELECT (SELECT COALESCE(sum(qte), 0) FROM entreeclts WHERE produitcltid = p_produitcltid) AS entree,
                 (SELECT COALESCE(sum(qte), 0) FROM sortieclts WHERE produitcltid = p_produitcltid) AS sortie) s
    WHERE p.produitcltid = p_produitcltid
$$;

CREATE FUNCTION galvalia_clientstock_changed() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP IN ('UPDATE', 'DELETE') THEN
        PERFORM galvalia_clientstock_refresh(OLD.produitcltid);
    END IF;
    IF TG_OP IN ('INSERT', 'UPDATE') THEN
        PERFORM galvalia_clientstock_refresh(NEW.produitcltid);
    END IF;
    RETURN NULL;
END $$;

CREATE TRIGGER entreeclts_stock AFTER INSERT OR DELETE ON entreeclts
    FOR EACH ROW EXECUTE FUNCTION galvalia_clientstock_changed();
CREATE TRIGGER entreeclts_stock_update AFTER UPDATE ON entreeclts
    FOR EACH ROW WHEN ((OLD.produitcltid, OLD.qte) IS DISTINCT FROM (NEW.produitcltid, NEW.qte))
    EXECUTE FUNCTION galvalia_clientstock_changed();

CREATE TRIGGER sortieclts_stock AFTER INSERT OR DELETE ON sortieclts
    FOR EACH ROW EXECUTE FUNCTION galvalia_clientstock_changed();
CREATE TRIGGER sortieclts_stock_update AFTER UPDATE ON sortieclts
    FOR EACH ROW WHEN ((OLD.produitcltid, OLD.qte) IS DISTINCT FROM (NEW.produitcltid, NEW.qte))
    EXECUTE FUNCTION galvalia_clientstock_changed();
