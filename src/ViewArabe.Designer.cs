namespace Galvalia {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Viewarabe {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Viewarabe() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Galvalia.Viewarabe", typeof(Viewarabe).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à تسبيق.
        /// </summary>
        internal static string acompte {
            get {
                return ResourceManager.GetString("acompte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à العنوان.
        /// </summary>
        internal static string adresse {
            get {
                return ResourceManager.GetString("adresse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Article.
        /// </summary>
        internal static string Article {
            get {
                return ResourceManager.GetString("Article", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Barcode.
        /// </summary>
        internal static string Barcode {
            get {
                return ResourceManager.GetString("Barcode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter.
        /// </summary>
        internal static string BtnAjouter {
            get {
                return ResourceManager.GetString("BtnAjouter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annuler.
        /// </summary>
        internal static string BtnAnnuler {
            get {
                return ResourceManager.GetString("BtnAnnuler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrer.
        /// </summary>
        internal static string BtnEnregistrer {
            get {
                return ResourceManager.GetString("BtnEnregistrer", resourceCulture);
            }
        }
        
        internal static string btnewvente {
            get {
                return ResourceManager.GetString("btnewvente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modifier.
        /// </summary>
        internal static string BtnModifier {
            get {
                return ResourceManager.GetString("BtnModifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Imprimer.
        /// </summary>
        internal static string BtnPrint {
            get {
                return ResourceManager.GetString("BtnPrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rechercher.
        /// </summary>
        internal static string BtnRechercher {
            get {
                return ResourceManager.GetString("BtnRechercher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        internal static string BtnSupprimer {
            get {
                return ResourceManager.GetString("BtnSupprimer", resourceCulture);
            }
        }
        
        internal static string btttt {
            get {
                return ResourceManager.GetString("btttt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Caisse.
        /// </summary>
        internal static string Caisse {
            get {
                return ResourceManager.GetString("Caisse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Carte bancaire.
        /// </summary>
        internal static string CarteBancaire {
            get {
                return ResourceManager.GetString("CarteBancaire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Client.
        /// </summary>
        internal static string Client {
            get {
                return ResourceManager.GetString("Client", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloture.
        /// </summary>
        internal static string Cloture {
            get {
                return ResourceManager.GetString("Cloture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Categorie.
        /// </summary>
        internal static string ColCategorie {
            get {
                return ResourceManager.GetString("ColCategorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ID.
        /// </summary>
        internal static string ColClientID {
            get {
                return ResourceManager.GetString("ColClientID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Code.
        /// </summary>
        internal static string Colcode {
            get {
                return ResourceManager.GetString("Colcode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom.
        /// </summary>
        internal static string ColNomClient {
            get {
                return ResourceManager.GetString("ColNomClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prix.u.achat.
        /// </summary>
        internal static string ColPrixAchat {
            get {
                return ResourceManager.GetString("ColPrixAchat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prix.u.vente.
        /// </summary>
        internal static string ColPrixVente {
            get {
                return ResourceManager.GetString("ColPrixVente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ID.
        /// </summary>
        internal static string ColProduitID {
            get {
                return ResourceManager.GetString("ColProduitID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Produit.
        /// </summary>
        internal static string ColProduitNom {
            get {
                return ResourceManager.GetString("ColProduitNom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à PVTTC.
        /// </summary>
        internal static string colpvttc {
            get {
                return ResourceManager.GetString("colpvttc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Qte.
        /// </summary>
        internal static string Colqte {
            get {
                return ResourceManager.GetString("Colqte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reference.
        /// </summary>
        internal static string Colreference {
            get {
                return ResourceManager.GetString("Colreference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Remise.
        /// </summary>
        internal static string ColRemise {
            get {
                return ResourceManager.GetString("ColRemise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stock.
        /// </summary>
        internal static string ColStock {
            get {
                return ResourceManager.GetString("ColStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléphone.
        /// </summary>
        internal static string ColTelephone {
            get {
                return ResourceManager.GetString("ColTelephone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Total.ttc.
        /// </summary>
        internal static string Coltotalttc {
            get {
                return ResourceManager.GetString("Coltotalttc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramétre.
        /// </summary>
        internal static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmation.
        /// </summary>
        internal static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez vous vraiment supprimer cette ligne ?.
        /// </summary>
        internal static string Confirmation_Delete_row {
            get {
                return ResourceManager.GetString("Confirmation_Delete_row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez vraiment vider toutes les lignes ?.
        /// </summary>
        internal static string Confirmation_vider_ticket {
            get {
                return ResourceManager.GetString("Confirmation_vider_ticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Creer Compte.
        /// </summary>
        internal static string CreateAccount {
            get {
                return ResourceManager.GetString("CreateAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à حساب.
        /// </summary>
        internal static string credit {
            get {
                return ResourceManager.GetString("credit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Facturation.
        /// </summary>
        internal static string Depense {
            get {
                return ResourceManager.GetString("Depense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à en.attente.
        /// </summary>
        internal static string enattente {
            get {
                return ResourceManager.GetString("enattente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Password.
        /// </summary>
        internal static string EntrezMotDePasse {
            get {
                return ResourceManager.GetString("EntrezMotDePasse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Espèce.
        /// </summary>
        internal static string Espece {
            get {
                return ResourceManager.GetString("Espece", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etat jour.
        /// </summary>
        internal static string EtatJournee {
            get {
                return ResourceManager.GetString("EtatJournee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à BON FACTURE.
        /// </summary>
        internal static string facture {
            get {
                return ResourceManager.GetString("facture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à عائلة.
        /// </summary>
        internal static string famille {
            get {
                return ResourceManager.GetString("famille", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à مفضّلة.
        /// </summary>
        internal static string favoris {
            get {
                return ResourceManager.GetString("favoris", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ولاء.
        /// </summary>
        internal static string fidelite {
            get {
                return ResourceManager.GetString("fidelite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe oublié ?.
        /// </summary>
        internal static string ForgotPassword {
            get {
                return ResourceManager.GetString("ForgotPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fournisseur.
        /// </summary>
        internal static string Fournisseur {
            get {
                return ResourceManager.GetString("Fournisseur", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Journal de caisse.
        /// </summary>
        internal static string JournalCaisse {
            get {
                return ResourceManager.GetString("JournalCaisse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Journal produits.
        /// </summary>
        internal static string JournalProduit {
            get {
                return ResourceManager.GetString("JournalProduit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom.d&apos;utilisateur.
        /// </summary>
        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisateur ou Mot de passe invalide.
        /// </summary>
        internal static string LoginError {
            get {
                return ResourceManager.GetString("LoginError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe correcte, vous allez être redirigé vers l&apos;accueil !.
        /// </summary>
        internal static string LoginSuccess {
            get {
                return ResourceManager.GetString("LoginSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Logout.
        /// </summary>
        internal static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à نوع الدفع.
        /// </summary>
        internal static string ModeReglement {
            get {
                return ResourceManager.GetString("ModeReglement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à مبلغ مستلم.
        /// </summary>
        internal static string montantrecu {
            get {
                return ResourceManager.GetString("montantrecu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à مبلغ مسترد.
        /// </summary>
        internal static string montantrendu {
            get {
                return ResourceManager.GetString("montantrendu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement effectué avec succès.
        /// </summary>
        internal static string MsgAjoutSucces {
            get {
                return ResourceManager.GetString("MsgAjoutSucces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmation.
        /// </summary>
        internal static string MsgConfirmation {
            get {
                return ResourceManager.GetString("MsgConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à  سطر.
        /// </summary>
        internal static string nombreligne {
            get {
                return ResourceManager.GetString("nombreligne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à لا.
        /// </summary>
        internal static string non {
            get {
                return ResourceManager.GetString("non", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à عدد.
        /// </summary>
        internal static string numero {
            get {
                return ResourceManager.GetString("numero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à نعم.
        /// </summary>
        internal static string oui {
            get {
                return ResourceManager.GetString("oui", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe.
        /// </summary>
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à تذكّري.
        /// </summary>
        internal static string rappel {
            get {
                return ResourceManager.GetString("rappel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à استقبال.
        /// </summary>
        internal static string Reception {
            get {
                return ResourceManager.GetString("Reception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Règlement Multiple.
        /// </summary>
        internal static string ReglementMultiple {
            get {
                return ResourceManager.GetString("ReglementMultiple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reléves clients.
        /// </summary>
        internal static string RelevesClients {
            get {
                return ResourceManager.GetString("RelevesClients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Remember Me.
        /// </summary>
        internal static string RememberMe {
            get {
                return ResourceManager.GetString("RememberMe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à الباقي غير مدفوع.
        /// </summary>
        internal static string restenonpaye {
            get {
                return ResourceManager.GetString("restenonpaye", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à إرجاع.
        /// </summary>
        internal static string retour {
            get {
                return ResourceManager.GetString("retour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à المبلغ الصافي.
        /// </summary>
        internal static string solde {
            get {
                return ResourceManager.GetString("solde", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à عائلة فرعية.
        /// </summary>
        internal static string sousfamille {
            get {
                return ResourceManager.GetString("sousfamille", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à حالة.
        /// </summary>
        internal static string status {
            get {
                return ResourceManager.GetString("status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stock.
        /// </summary>
        internal static string Stock {
            get {
                return ResourceManager.GetString("Stock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à هاتف.
        /// </summary>
        internal static string telephone {
            get {
                return ResourceManager.GetString("telephone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à تذكرة.
        /// </summary>
        internal static string ticket {
            get {
                return ResourceManager.GetString("ticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à في الانتظار.
        /// </summary>
        internal static string ticketenattente {
            get {
                return ResourceManager.GetString("ticketenattente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tickets.
        /// </summary>
        internal static string Tickets {
            get {
                return ResourceManager.GetString("Tickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Totalt Net.
        /// </summary>
        internal static string totalnet {
            get {
                return ResourceManager.GetString("totalnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Total Net Brut.
        /// </summary>
        internal static string totalnetbrut {
            get {
                return ResourceManager.GetString("totalnetbrut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à مخلص.
        /// </summary>
        internal static string totalpaye {
            get {
                return ResourceManager.GetString("totalpaye", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ضريبة القيمة المضافة.
        /// </summary>
        internal static string tva {
            get {
                return ResourceManager.GetString("tva", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom.d&apos;utillisateur.
        /// </summary>
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à بائع.
        /// </summary>
        internal static string Vendeur {
            get {
                return ResourceManager.GetString("Vendeur", resourceCulture);
            }
        }
    }
}
