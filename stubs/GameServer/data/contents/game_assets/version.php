{"dir":"v1","files_scenes":"1","files_resources":"1","files_battle_sprite":"1","files_game_events":"1"}
