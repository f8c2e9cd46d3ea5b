// Every function that the components call through IJSRuntime. Each area keeps its code between
// its own markers.

// ==== model panel ====
// ==== end ====

// ==== help viewer ====
// ==== end ====

// ==== editors ====
// ==== end ====

// ==== texture graph ====
// ==== end ====

// ==== main screen ====
// ==== end ====
