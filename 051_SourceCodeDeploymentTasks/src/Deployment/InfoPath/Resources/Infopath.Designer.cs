namespace SourceCode.DeploymentTasks.Deployment.InfoPath.Resources {
    /// <summary>
    ///   Τάξη ισχυρού τύπου πόρου, για αναζήτηση συμβολοσειρών τοπικής ρύθμισης, κ.λπ.
    /// </summary>
    // Αυτή η κλάση δημιουργήθηκε αυτόματα από την κλάση StronglyTypedResourceBuilder
    // μέσω ενός εργαλείου όπως ResGen ή Visual Studio.
    // Για να προσθέσετε ή να αφαιρέσετε ένα μέλος, επεξεργαστείτε το αρχείο .ResX και στη συνέχεια επανεκτελέστε το ResGen
    // με το διακόπτη /str ή ξαναδημιουργήστε το έργο VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Infopath {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Infopath() {
        }
        
        /// <summary>
        ///   Επιστρέφει την προσωρινά αποθηκευμένη στιγμιαία κλάση ResourceManager που χρησιμοποιείται από αυτήν την κλάση.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.DeploymentTasks.Deployment.InfoPath.Resources.Infopath", typeof(Infopath).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Παρατίθεται μια επίσημη παράβαση όλων των αναζητήσεων πόρων που χρησιμοποιούν αυτήν την ισχυρού τύπου κλάση πόρων.
        /// </summary>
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
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Γίνεται έλεγχος τοπικού διακομιστή για το εάν έχει εγκατασταθεί η υπηρεσία Excel&quot;.
        /// </summary>
        internal static string info_CheckingIfFormsServicesIsInstalled {
            get {
                return ResourceManager.GetString("info_CheckingIfFormsServicesIsInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;InfoPath Form Template for {0}&quot;.
        /// </summary>
        internal static string info_FormTemplateDescription {
            get {
                return ResourceManager.GetString("info_FormTemplateDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η ολοκλήρωση της δημιουργίας φορμών InfoPath έγινε με επιτυχία&quot;.
        /// </summary>
        internal static string info_InfopathTaskCompleted {
            get {
                return ResourceManager.GetString("info_InfopathTaskCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η δημιουργία φορμών InfoPath ξεκίνησε στις   {0}&quot;.
        /// </summary>
        internal static string info_InfopathTaskStarted {
            get {
                return ResourceManager.GetString("info_InfopathTaskStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η βιβλιοθήκη φορμών InfoPath {0} δημιουργήθηκε με επιτυχία&quot;.
        /// </summary>
        internal static string info_SuccessfullyCreatedIPFormLibrary {
            get {
                return ResourceManager.GetString("info_SuccessfullyCreatedIPFormLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Το πρότυπο φόρμας InfoPath άνοιξε με επιτυχία στο {0}&quot;.
        /// </summary>
        internal static string info_SuccessfullyOpenedFormTemplate {
            get {
                return ResourceManager.GetString("info_SuccessfullyOpenedFormTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Τα αρχεία {0} δημοσιεύτηκαν με επιτυχία ως τύπος περιεχομένου&quot;.
        /// </summary>
        internal static string info_SuccessfullyPublishedAsContentType {
            get {
                return ResourceManager.GetString("info_SuccessfullyPublishedAsContentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η φόρμα InfoPath {0}.xsn δημοσιεύτηκε με επιτυχία σε βιβλιοθήκη με τύπους περιεχομένου εφαρμογής&quot;.
        /// </summary>
        internal static string info_SuccessfullyPublishedAsContentTypeFormLibrary {
            get {
                return ResourceManager.GetString("info_SuccessfullyPublishedAsContentTypeFormLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η φόρμα InfoPath {0}.xsn δημοσιεύτηκε με επιτυχία σε βιβλιοθήκη με τύπους περιεχομένου εφαρμογής χωρίς InfoPath Forms Services&quot;.
        /// </summary>
        internal static string info_SuccessfullyPublishedToFormLibraryWithoutFormsServices {
            get {
                return ResourceManager.GetString("info_SuccessfullyPublishedToFormLibraryWithoutFormsServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Τα δεδομένα του προτύπου InfoPath {0} δημοσιεύτηκαν με επιτυχία{1}&quot;.
        /// </summary>
        internal static string info_SuccessfullyPublishedToNetwork {
            get {
                return ResourceManager.GetString("info_SuccessfullyPublishedToNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Το υλικό σύνδεσης δεδομένων με επιτυχία επέστρεψε στο πρότυπο &apos;{0}&apos;.&quot;.
        /// </summary>
        internal static string info_SuccessfullyUploadedDataConnectionFiles {
            get {
                return ResourceManager.GetString("info_SuccessfullyUploadedDataConnectionFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Το InfoPath Forms Services δεν είναι εγκατεστημένο στο διακομιστή {0}.  Ο διακομιστής χωρίς InfoPath Forms Services δεν υποστηρίζεται στην παρούσα κυκλοφορία.&quot;.
        /// </summary>
        internal static string warning_FormServicesNotInstalled {
            get {
                return ResourceManager.GetString("warning_FormServicesNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που είναι της μορφής &quot;Η δυνατότητα χρήσης των φορμών σε ένα πρόγραμμα περιήγησης δεν έχει προγραμματιστεί για φόρμες σε τύπους περιεχομένου&quot;.
        /// </summary>
        internal static string warning_BrowserEnableFormsFailed {
            get {
                return ResourceManager.GetString("warning_BrowserEnableFormsFailed", resourceCulture);
            }
        }
    }
}
