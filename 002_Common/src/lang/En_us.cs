/*
 * Holds a fixed table of user-facing message strings, keyed by identifiers that begin with
 * "menu_", for the rest of the program to look up by key. The values are Polish-language text.
 * They cover domain-name validation, printing and envelope-loading errors, navigation link labels
 * and sender and recipient prompts. The table is built once, when the static class is first
 * touched, and nothing in this code changes it afterwards. Some values contain HTML "<br />"
 * breaks and one contains CRLF, so how a message looks depends on where the caller displays it.
 */
using System.Collections.Generic;

namespace Common.lang
{
    /// <summary>
    /// A static holder with no instance state. Its one member is the Default table, so every reader
    /// shares the same dictionary object.
    /// </summary>
    public static class En_us
    {
        /// <summary>
        /// A collection initializer builds this by calling Add once per entry, so a repeated key
        /// would throw during static initialization and surface as a TypeInitializationException;
        /// each new key must therefore be unique. Lookups use the default case-sensitive ordinal
        /// string comparison. Indexing with an absent key throws KeyNotFoundException, while
        /// TryGetValue returns false. The field is public, static and not readonly, so any code can
        /// add, replace or remove entries, or swap the whole dictionary, and every later lookup
        /// sees that change. Values ending in a space or ": " rely on the caller to append the text
        /// that follows.
        /// </summary>
        public static Dictionary<string, string> Default = new Dictionary<string, string>
        {

            { "menu_nieprawidlowa", "Nieprawidlowa nazwa domeny.\r\nDomena powinna zawierac tylko litery, cyfry oraz znak '-'.\r\nNie powinna rozpoczynac sie oraz konczyc '-'." },
           
            { "menu_adres", "Adres domeny" },
         
            { "menu_nieparawidlowa", "Nieprawidłowa nazwa domeny. <br />Domena powinna zawierać tylko litery, cyfry od 0 do 9 oraz znak - .<br />Nie powinna rozpoczynać się lub kończyć na domenie znakiem - .<br />Po wpisaniu adresu należy wcisnąć klawisz Tab.<br />W pole Adres wpisz bez zmian." },
            { "menu_wyloguj.x", "Czy chcesz wylogować się z aplikacji? " },
            { "menu_symbol", "Z tyłu na kopercie znajduje się symbol – oznaczający co zostało wykonane z koperta." },
            { "menu_operatora_pocztowego", "Zły znak operatora pocztowego." },
            { "menu_protokol", "Nieznany protokól: " },
            { "menu_wystepuja_komunikacji", "Wystąpił błąd podczas nawiązywania komunikacji z urządzeniem drukującym. <br />Zalecane jest ponowne wygenerowanie certyfikatu bezpieczeństwa." },
            { "menu_drukowania", "Wystąpił błąd podczas przygotowania zlecenia drukowania." },
            { "menu_ladowania", "Wystąpił błąd podczas ładowania koperty PPC.<br />Koperta nie może być załadowana do systemu PocztexNet.<br />Jest zablokowana? Jest w systemie Pocztex Soft?" },
            { "menu_typer", "Wystąpił błąd.<br />Brak określonego typer-a wymaganego do druku." },
            { "menu_dane_wejsciowe", "Wystąpił błąd.<br />Brak danych wejściowych." },
            { "menu_pamiec", "Błąd pamięci. <br />Sprawdź podłączenie urządzenia drukującego." },
            { "menu_przeksztalcenie_szablonu", "Wystąpił błąd <br />podczas przekształcenia szablonu." },
            { "menu_proces", "Proces " },
            { "menu_ukonczony", "zakończony" },
            { "menu_anulowany", "anulowany przez użytkownika" },
            { "menu_blokada_drukowania", "Blokada drukowania " },
            { "menu_bledu_przy_komunikacji", "Błąd przy komunikacji z witryną drukowania." },
            { "menu_wersji_klienta", "Brak wymaganej wersji komponentu klienta do druku." },
            { "menu_ostatnich_plikow_druku", "Brak ostatnich plików druku." },
            { "menu_blokada_ponownego_drukowania", "Blokada ponownego drukowania " },
            { "menu_blokada_naglowek", "Błąd przy komunikacji z witryną drukowania." },
            { "menu_blokada_tresc", "Wymagane ponowne uruchomienie automatycznego logowania." },
            { "menu_wymagane_uprawnienia", "Uzyskano wymagane uprawnienia.<br />Można ponownie wytworzyć żetony." },
            { "menu_adres_wspolny", "Adres wspólny" },
            { "menu_adres2", "Adres 2" },
            { "menu_link_nastepny", "Następny" },
            { "menu_link_poprzedni", "Poprzedni" },
            { "menu_link_nadanie_masowe", "NADANIE MASOWE ROZWIŃ|ZWIŃ" },
            { "menu_link_logowanie", "Logowanie do e-usługi" },
            { "menu_link_wspolny_adres", "Wspólny adres nadawcy PPC" },
            { "menu_link_wazne", "WAŻNE!" },
            { "menu_link_futerzysta", "Futerzysta zwrotny" },
            { "menu_link_kopertownik", "Kopertownik" },
            { "menu_link_etykietownik", "Etykietownik" },
            { "menu_link_edytor", "Edytor" },
            { "menu_element", "Tablica potomków nie może zawierać null albo puste wartości elementów." },
            { "menu_blad_danych", "Błędne dane. Opis koperty nie zawiera pola wymaganego do ładowania do systemu PocztexNet" },
            { "menu_blad_parametrow", "Błąd w parametrach specyfikacji <br />metody sortowania porządku rosnącego lub metody: " },
            { "menu_blad_wczytywania_szablonu", "Błąd przy wczytywaniu szablonu koperty(użytkownika)." },
            { "menu_szablon_nie_mozna_znalezc", "Nie można znaleźć szablonu koperty w pliku załadowania koperty." },
            { "menu_makieta_nie_mozna_znalezc", "Brak profilu wydruku (makiety), w pliku podstawowych danych." },
            { "menu_makieta_brak_pliku", "Brak pliku na profilu makiety." },
            { "menu_makieta_zle_miejce", "Zła lokalizacja pliku profilu makiety - inny BID: " },
            { "menu_to_mozna_nie_skasowac", "Tego nie można skasować" },
            { "menu_brak_wymaganego_parametru", "Brak wymaganego parametru 'P: " },
            { "menu_podczas_przygotowania_koperty", "Podczas przygotowania koperty wystąpił nieznany błąd." },
            { "menu_albo_on", "albo_on" },
            { "menu_pozostaly_link", "Pozostaly link" },
            { "menu_wprowadz", "Wprowadź wszystkie wymagane dane." },
            { "menu_kod_nadawca", "Wymagane jest <br />podanie poprawnego kodu" },
            { "menu_kod_odbiorca", "Proszę podać kod pocztowy <br />dla odbiorcy" },
            { "menu_przeszly", "Przeszły nadawca: " },
            { "menu_przeszly_ostrzezenie", "Przeszły nadawca – ostrzeżenie" }
        };
    }
}
